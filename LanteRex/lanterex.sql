-- Schema of the LanteRex database (Firebird, DB_TYPE 2; CNSTR in LanteRex.exe.config): the tables that LanteRex and
-- CYBERO.Base read and write. The rows come from the program that is updated; see README (LanteRex).

-- current version (EXE_VERSION empty; CYBERO.Base Info.GetVersion): the newest up_datum wins
create table CC$VERSION (version varchar(20), up_datum timestamp);

-- licence (CYBERO.Base Info.GetKey, LizParser): row id 2, "05" licence lines, "06" licence key;
-- LizParser reads "05" as the sixth column of select *, so "01" to "04" stand before it
create table CC$LIZ (id integer, "01" varchar(10), "02" varchar(10), "03" varchar(10), "04" varchar(10),
    "05" blob sub_type 0, "06" varchar(200));

-- logged-in users (CHECK_CON): a session without logout_time and a session_time of the last 3 minutes
create table user_log (user_name varchar(50), ip varchar(50), session_time timestamp, logout_time timestamp);

-- update log (DBLOG): the row of each package's sw_version is marked finished with its status
create table sw_update (sw_version varchar(20), fl_finished integer, update_time timestamp, status integer);

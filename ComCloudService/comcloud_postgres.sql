-- Schema of the ComCloudService database on PostgreSQL (CnType 3), used when several instances share one
-- database (MultiInstance). The queue reads the active flag as "ACTIVE" on PostgreSQL and as active elsewhere:
-- both names stand for the same value.

CREATE TABLE endpoint (id serial PRIMARY KEY, ident varchar(256) UNIQUE, app_type integer, active integer DEFAULT 1,
    "ACTIVE" integer GENERATED ALWAYS AS (active) STORED,
    last_login timestamp DEFAULT CURRENT_TIMESTAMP, last_disconnect timestamp, disconnect_code integer, firebase_token varchar(1024));
CREATE TABLE packet_queue (id bigserial PRIMARY KEY, src varchar(256), dest varchar(256), packet_typ integer, fu_name varchar(256),
    res_ident varchar(256), raw_packet bytea, inserted timestamp DEFAULT CURRENT_TIMESTAMP);
CREATE INDEX packet_queue_dest ON packet_queue (dest);
CREATE TABLE coms_settings (id integer PRIMARY KEY, guid varchar(256), local_access_token varchar(256));
CREATE TABLE service_instance (id serial PRIMARY KEY, service varchar(256), host_adr varchar(256), int_port integer, info_port integer,
    ext_port varchar(256), start_time timestamp, heartbeat timestamp);

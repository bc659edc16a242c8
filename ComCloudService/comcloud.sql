-- Schema of the ComCloudService database (SQLite, CnType 5): endpoints, the packet queue, the service settings
-- and the registry of running service instances. Queue ids are message ids: never used twice (AUTOINCREMENT).

CREATE TABLE endpoint (id INTEGER PRIMARY KEY, ident TEXT UNIQUE, app_type INTEGER, active INTEGER DEFAULT 1,
    last_login TEXT DEFAULT CURRENT_TIMESTAMP, last_disconnect TEXT, disconnect_code INTEGER, firebase_token TEXT);
CREATE TABLE packet_queue (id INTEGER PRIMARY KEY AUTOINCREMENT, src TEXT, dest TEXT, packet_typ INTEGER, fu_name TEXT, res_ident TEXT,
    raw_packet BLOB, inserted TEXT DEFAULT CURRENT_TIMESTAMP);
CREATE INDEX packet_queue_dest ON packet_queue (dest);
CREATE TABLE coms_settings (id INTEGER PRIMARY KEY, guid TEXT, local_access_token TEXT);
CREATE TABLE service_instance (id INTEGER PRIMARY KEY, service TEXT, host_adr TEXT, int_port INTEGER, info_port INTEGER,
    ext_port TEXT, start_time TEXT, heartbeat TEXT);

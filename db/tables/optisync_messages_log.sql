DROP TABLE IF EXISTS mbiz.optisync_messages_log CASCADE;
CREATE TABLE mbiz.optisync_messages_log (
    id serial PRIMARY KEY, method_id integer, method_name varchar(60), mp_interface integer, guid varchar(60), pbr_id integer,
    creation_date timestamp, request text, response text, status integer
);

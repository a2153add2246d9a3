DROP TABLE IF EXISTS mbiz.pbr_messages_log CASCADE;
CREATE TABLE mbiz.pbr_messages_log (
    id serial PRIMARY KEY, module_id integer, module_name varchar(60), interface_id integer, interface_name varchar(120), method_id integer, method_name varchar(120),
    guid varchar(60), pbr_id integer, creation_date timestamp, request text, response text, status varchar(60)
);

DROP TABLE IF EXISTS mbiz.optisync_incoming_messages_log CASCADE;
CREATE TABLE mbiz.optisync_incoming_messages_log (
    id serial PRIMARY KEY, status varchar(60), communicate text, error text, output_data text, input_data text, task_id integer,
    system_text varchar(120), method varchar(60), priority varchar(30), task_date varchar(40), synchronization_date varchar(40)
);

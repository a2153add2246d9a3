DROP TABLE IF EXISTS mbiz.ws_log CASCADE;
CREATE TABLE mbiz.ws_log (
    op_id serial PRIMARY KEY,
    kontr_id integer,
    ip varchar(100),
    nr_przekierowanego varchar(100),
    guid varchar(100),
    data timestamp,
    metoda varchar(100),
    serwer varchar(100),
    zrodlo varchar(100)
);

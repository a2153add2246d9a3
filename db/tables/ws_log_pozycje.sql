DROP TABLE IF EXISTS mbiz.ws_log_pozycje CASCADE;
CREATE TABLE mbiz.ws_log_pozycje (
    op_id integer,
    lp integer,
    pytanie text,
    odpowiedz text,
    poz_id integer
);

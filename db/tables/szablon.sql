DROP TABLE IF EXISTS mbiz.szablon CASCADE;
CREATE TABLE mbiz.szablon (
    dane_id integer PRIMARY KEY, dane text, aktualizuj varchar(1) DEFAULT 'T'
);

DROP TABLE IF EXISTS mbiz.s_znacznik_kolor_kontrahent CASCADE;
CREATE TABLE mbiz.s_znacznik_kolor_kontrahent (
    kolor_id integer PRIMARY KEY, nazwa varchar(60), opis varchar(250)
);

DROP TABLE IF EXISTS mbiz.kasa_protokol_kasa CASCADE;
CREATE TABLE mbiz.kasa_protokol_kasa (
    prot_id serial PRIMARY KEY, dok_zrodlo_id integer, dok_docelowo_id integer, uzyt_id integer, wartosc numeric(14,2), numer varchar(40)
);

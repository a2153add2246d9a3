DROP TABLE IF EXISTS mbiz.kasa_protokol_raport CASCADE;
CREATE TABLE mbiz.kasa_protokol_raport (
    prot_id serial PRIMARY KEY, raport_zrodlo_id integer, raport_docelowo_id integer, uzyt_id integer, wartosc_stwierdzona numeric(14,2), wartosc_wyliczona numeric(14,2), numer varchar(40)
);

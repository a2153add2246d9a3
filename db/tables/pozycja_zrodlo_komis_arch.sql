DROP TABLE IF EXISTS mbiz.pozycja_zrodlo_komis_arch CASCADE;
CREATE TABLE mbiz.pozycja_zrodlo_komis_arch (
    id serial PRIMARY KEY,
    pozzr_id integer, poz_id integer, pz_id integer, data_pz timestamp, ilosc numeric(14,4) DEFAULT 0, data timestamp DEFAULT now()
);

DROP TABLE IF EXISTS mbiz.pozycja_zrodlo_komis_arch CASCADE;
CREATE TABLE mbiz.pozycja_zrodlo_komis_arch (
    pozzr_id integer PRIMARY KEY,
    poz_id integer, pz_id integer, data_pz timestamp, ilosc numeric(14,4) DEFAULT 0, data timestamp DEFAULT now()
);

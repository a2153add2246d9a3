DROP TABLE IF EXISTS mbiz.pozycja_zrodlo CASCADE;
CREATE TABLE mbiz.pozycja_zrodlo (
    poz_id integer, pz_id integer, ilosc numeric(14,3),
    pozzr_id serial PRIMARY KEY,
    data_pz timestamp
);

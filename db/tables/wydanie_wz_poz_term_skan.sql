DROP TABLE IF EXISTS mbiz.wydanie_wz_poz_term_skan CASCADE;
CREATE TABLE mbiz.wydanie_wz_poz_term_skan (
    skan_id serial PRIMARY KEY,
    poz_id integer,
    ilosc numeric(14,4),
    data_skanu timestamp DEFAULT now(),
    uzyt_id integer,
    lokalizacja_id integer
);

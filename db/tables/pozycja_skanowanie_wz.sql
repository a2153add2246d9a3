DROP TABLE IF EXISTS mbiz.pozycja_skanowanie_wz CASCADE;
CREATE TABLE mbiz.pozycja_skanowanie_wz (
    poz_id integer PRIMARY KEY, ilosc numeric(14,3), uzyt_id integer,
    data_modyfikacji timestamp DEFAULT current_timestamp
);

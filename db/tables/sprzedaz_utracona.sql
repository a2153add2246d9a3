DROP TABLE IF EXISTS mbiz.sprzedaz_utracona CASCADE;
CREATE TABLE mbiz.sprzedaz_utracona (
    id serial PRIMARY KEY,
    art_id integer,
    ilosc numeric(14,4),
    data_utraty timestamp DEFAULT now()
);

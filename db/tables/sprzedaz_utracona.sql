DROP TABLE IF EXISTS mbiz.sprzedaz_utracona CASCADE;
CREATE TABLE mbiz.sprzedaz_utracona (
    id serial PRIMARY KEY,
    art_id integer,
    ilosc numeric(14,4),
    data_utraty timestamp DEFAULT now(),
    kontr_id integer, uzyt_id integer, netto_zakup numeric(14,2), netto_zbyt numeric(14,2)
);

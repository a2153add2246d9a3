DROP TABLE IF EXISTS mbiz.magazyn_wydanie_braki CASCADE;
CREATE TABLE mbiz.magazyn_wydanie_braki (
    braki_id serial PRIMARY KEY,
    poz_id integer,
    ilosc numeric(14,4),
    uzyt_id integer,
    data_utworzenia timestamp DEFAULT now()
);

DROP TABLE IF EXISTS mbiz.dostawa_poz_skanowanie CASCADE;
CREATE TABLE mbiz.dostawa_poz_skanowanie (
    poz_skan_id serial PRIMARY KEY,
    poz_id integer,
    ilosc numeric(14,4),
    data timestamp DEFAULT now(),
    uzyt_mag_id integer,
    znacznik_skan char(1),
    lokalizacja_id integer
);

DROP TABLE IF EXISTS mbiz.pozycja_blokada_zdarzenie CASCADE;
CREATE TABLE mbiz.pozycja_blokada_zdarzenie (
    id serial PRIMARY KEY,
    poz_blokujaca_id integer,
    poz_blokowana_id integer,
    blokada_zmiana numeric(14,3),
    typ_zdarzenia integer,
    uzyt_id integer,
    data timestamp DEFAULT now()
);

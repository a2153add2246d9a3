DROP TABLE IF EXISTS mbiz.magazyn_zwrot_poz CASCADE;
CREATE TABLE mbiz.magazyn_zwrot_poz (
    pozzwr_id serial PRIMARY KEY,
    zwrot_id integer,
    art_id integer,
    ilosc numeric(14,4),
    status char(1) DEFAULT 'O'
);

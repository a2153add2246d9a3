DROP TABLE IF EXISTS mbiz.magazyn_dok_anulowanie CASCADE;
CREATE TABLE mbiz.magazyn_dok_anulowanie (
    anul_id serial PRIMARY KEY,
    zwrot_id integer,
    wydanie_id integer,
    uzyt_id integer,
    uwagi varchar(500),
    data timestamp DEFAULT now()
);

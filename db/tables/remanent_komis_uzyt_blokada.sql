DROP TABLE IF EXISTS mbiz.remanent_komis_uzyt_blokada CASCADE;
CREATE TABLE mbiz.remanent_komis_uzyt_blokada (
    id serial PRIMARY KEY,
    nr_magazynu integer, lokalizacja_id integer UNIQUE, uzyt_id integer, zakonczono char(1) DEFAULT 'N', data timestamp DEFAULT now()
);

DROP TABLE IF EXISTS mbiz.remanent_blednekody CASCADE;
CREATE TABLE mbiz.remanent_blednekody (
    id serial PRIMARY KEY,
    art_id integer, nr_magazynu integer, uzyt_id integer, kodkreskowy varchar(60), powodbledu varchar(250), data timestamp DEFAULT now(),
    blad_id serial
);

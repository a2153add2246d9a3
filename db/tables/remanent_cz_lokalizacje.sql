DROP TABLE IF EXISTS mbiz.remanent_cz_lokalizacje CASCADE;
CREATE TABLE mbiz.remanent_cz_lokalizacje (
    rlok_id serial PRIMARY KEY,
    lokalizacja_id integer, uzyt_id integer, status char(1), data timestamp DEFAULT now()
);

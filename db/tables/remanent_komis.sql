DROP TABLE IF EXISTS mbiz.remanent_komis CASCADE;
CREATE TABLE mbiz.remanent_komis (
    rk_id serial PRIMARY KEY,
    art_id integer, mag_id integer, nr_magazynu integer, lokalizacja_id integer, artreg_id integer,
    stan_calkowity numeric(14,4) DEFAULT 0, stan_stwierdzony numeric(14,4) DEFAULT 0
);

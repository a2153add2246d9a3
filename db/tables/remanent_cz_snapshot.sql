DROP TABLE IF EXISTS mbiz.remanent_cz_snapshot CASCADE;
CREATE TABLE mbiz.remanent_cz_snapshot (
    rs_id serial PRIMARY KEY,
    art_id integer, nr_magazynu integer, lokalizacja_id integer, filia_id integer, uzyt_id integer, art_id_reg integer, edycja_id integer,
    stan_lokalizacja numeric(14,4) DEFAULT 0, roznica numeric(14,4),
    data_wpisu timestamp DEFAULT now(), data_zmiany timestamp,
    prefiks_rem varchar(5), indeks_rem varchar(50), nazwa_rem varchar(250), prefiks_indeks_rem varchar(60), login_rem varchar(60)
);

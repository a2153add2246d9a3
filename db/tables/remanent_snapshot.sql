DROP TABLE IF EXISTS mbiz.remanent_snapshot CASCADE;
CREATE TABLE mbiz.remanent_snapshot (
    rs_id serial PRIMARY KEY,
    mig_id integer, art_id integer, nr_magazynu integer, uzyt_id integer, filia_id integer, art_id_reg integer, edycja_id integer,
    stan_calkowity numeric(14,4) DEFAULT 0, stan_wz numeric(14,4) DEFAULT 0, stan_stwierdzony numeric(14,4) DEFAULT 0, roznica numeric(14,4) DEFAULT 0,
    czy_roznica varchar(1) DEFAULT 'N', zerowanie char(1) DEFAULT 'N', ostatni char(1) DEFAULT 'T', uwagi varchar(500) DEFAULT '',
    prefiks_rem varchar(5), indeks_rem varchar(50), nazwa_rem varchar(250), prefiks_indeks_rem varchar(60), login_rem varchar(60),
    strefa_rem varchar(100) DEFAULT '', regal_rem varchar(100) DEFAULT '',
    -- -infinity is what the driver writes for DateTime.MinValue, the code's "not counted yet"
    data_wpisu timestamp DEFAULT now(), data_zmiany timestamp DEFAULT '-infinity'
);

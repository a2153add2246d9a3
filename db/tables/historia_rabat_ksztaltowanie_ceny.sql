DROP TABLE IF EXISTS mbiz.historia_rabat_ksztaltowanie_ceny CASCADE;
CREATE TABLE mbiz.historia_rabat_ksztaltowanie_ceny (
    id serial PRIMARY KEY, kontr_id integer, nr_grupy_rabatowej jsonb, uzyt_id integer, rabat_stan_poprzedni_procent numeric(12,2), data_zmiany timestamp
);

DROP TABLE IF EXISTS mbiz.historia_rabat CASCADE;
CREATE TABLE mbiz.historia_rabat (
    historia_rabat_id serial PRIMARY KEY, kontr_id integer, nr_grupy_rabatowej integer, uzyt_id integer, rabat_stan_poprzedni numeric(12,2), data_zmiany timestamp
);

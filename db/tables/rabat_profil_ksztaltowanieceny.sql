DROP TABLE IF EXISTS mbiz.rabat_profil_ksztaltowanieceny CASCADE;
CREATE TABLE mbiz.rabat_profil_ksztaltowanieceny (
    unit_position jsonb,
    nr_profilu integer,
    wartosc numeric(9,2)
);

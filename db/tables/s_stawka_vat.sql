DROP TABLE IF EXISTS mbiz.s_stawka_vat CASCADE;
CREATE TABLE mbiz.s_stawka_vat (
    nr_stawki_vat integer PRIMARY KEY,
    procent_vat numeric(6,2),
    oznaczenie varchar(10)
);

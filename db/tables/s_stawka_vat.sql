DROP TABLE IF EXISTS mbiz.s_stawka_vat CASCADE;
CREATE TABLE mbiz.s_stawka_vat (
    nr_stawki_vat integer PRIMARY KEY,
    procent_vat numeric(6,2),
    oznaczenie varchar(10), domyslna varchar(1) DEFAULT 'N', aktywna varchar(1) DEFAULT 'T', fisk_char varchar(5), fisk_int varchar(5), nr_stawki_vat_org integer
);

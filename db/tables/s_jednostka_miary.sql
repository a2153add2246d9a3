DROP TABLE IF EXISTS mbiz.s_jednostka_miary CASCADE;
CREATE TABLE mbiz.s_jednostka_miary (
    nr_jednostki_miary integer PRIMARY KEY,
    oznaczenie varchar(20),
    domyslna varchar(1) DEFAULT 'N',
    aktywna varchar(1) DEFAULT 'T'
);

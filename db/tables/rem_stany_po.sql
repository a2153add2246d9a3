DROP TABLE IF EXISTS mbiz.rem_stany_po CASCADE;
CREATE TABLE mbiz.rem_stany_po (
    art_id integer, prefiks varchar(5), indeks varchar(50), nazwa varchar(250), cena_jednostkowa numeric(14,4) DEFAULT 0,
    ilosc_faktyczna numeric(14,3) DEFAULT 0, ilosc_ksiegowa numeric(14,3) DEFAULT 0, ilosc_plus numeric(14,3) DEFAULT 0, ilosc_minus numeric(14,3) DEFAULT 0,
    cena_plus numeric(14,2) DEFAULT 0, cena_minus numeric(14,2) DEFAULT 0
);

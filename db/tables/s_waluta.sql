DROP TABLE IF EXISTS mbiz.s_waluta CASCADE;
CREATE TABLE mbiz.s_waluta (
    nr_waluty integer PRIMARY KEY,
    symbol varchar(5),
    nazwa varchar(50),
    aktywna varchar(1) DEFAULT 'T',
    domyslna varchar(1) DEFAULT 'N',
    nr_waluty_org integer,
    nr_waluty_akt integer, kurs_przejscia numeric(14,6), panstwo varchar(60)
);

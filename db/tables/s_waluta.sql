DROP TABLE IF EXISTS mbiz.s_waluta CASCADE;
CREATE TABLE mbiz.s_waluta (
    nr_waluty integer PRIMARY KEY,
    symbol varchar(5),
    nazwa varchar(50),
    aktywna varchar(1) DEFAULT 'T',
    domyslna varchar(1) DEFAULT 'N'
);

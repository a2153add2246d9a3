DROP TABLE IF EXISTS mbiz.obroty_typ CASCADE;
CREATE TABLE mbiz.obroty_typ (
    typ varchar(10), prefiks varchar(5), data timestamp,
    netto numeric(14,2) DEFAULT 0, brutto numeric(14,2) DEFAULT 0, marza numeric(14,2) DEFAULT 0, ilosc numeric(14,3) DEFAULT 0,
    filia_id integer, nr_magazynu integer
);

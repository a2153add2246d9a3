DROP TABLE IF EXISTS mbiz.obroty_uslugi CASCADE;
CREATE TABLE mbiz.obroty_uslugi (
    kontr_id integer, prefiks varchar(5), data timestamp,
    netto numeric(14,2) DEFAULT 0, brutto numeric(14,2) DEFAULT 0,
    filia_id integer, nr_magazynu integer
);

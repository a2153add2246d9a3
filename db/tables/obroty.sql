DROP TABLE IF EXISTS mbiz.obroty CASCADE;
CREATE TABLE mbiz.obroty (
    kontr_id integer, prefiks varchar(5), data timestamp,
    netto numeric(14,2) DEFAULT 0, brutto numeric(14,2) DEFAULT 0, marza numeric(14,2) DEFAULT 0, ilosc numeric(14,3) DEFAULT 0,
    netto_pg numeric(14,2) DEFAULT 0, brutto_pg numeric(14,2) DEFAULT 0, marza_pg numeric(14,2) DEFAULT 0, ilosc_pg numeric(14,3) DEFAULT 0,
    filia_id integer, nr_magazynu integer,
    marzap numeric(14,2) DEFAULT 0, marzap_pg numeric(14,2) DEFAULT 0, tylkoodczyt varchar(1) DEFAULT 'N'
);

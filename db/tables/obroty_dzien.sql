DROP TABLE IF EXISTS mbiz.obroty_dzien CASCADE;
CREATE TABLE mbiz.obroty_dzien (
    data timestamp,
    netto numeric(14,2) DEFAULT 0, brutto numeric(14,2) DEFAULT 0, marza numeric(14,2) DEFAULT 0, ilosc numeric(14,3) DEFAULT 0,
    netto_pg numeric(14,2) DEFAULT 0, brutto_pg numeric(14,2) DEFAULT 0, marza_pg numeric(14,2) DEFAULT 0, ilosc_pg numeric(14,3) DEFAULT 0,
    filia_id integer, nr_magazynu integer
);

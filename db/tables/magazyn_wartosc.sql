DROP TABLE IF EXISTS mbiz.magazyn_wartosc CASCADE;
CREATE TABLE mbiz.magazyn_wartosc (
    data timestamp, filia_id integer, nr_magazynu integer,
    netto numeric(16,2) DEFAULT 0, ilosc numeric(16,3) DEFAULT 0, netto_dok numeric(16,2) DEFAULT 0, ilosc_dok numeric(16,3) DEFAULT 0,
    tylkoodczyt varchar(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.reklamacje_rynek_historia CASCADE;
CREATE TABLE mbiz.reklamacje_rynek_historia (
    id serial PRIMARY KEY, rekl_id integer, uwagi text, status varchar(1), uwagi_operator text, data_modyfikacji timestamp, opis_wady text,
    wymiana_korekta varchar(50), wykrycie_wady text, ilosc numeric(14,3)
);

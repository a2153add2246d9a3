DROP TABLE IF EXISTS mbiz.pozycja_zamowienia CASCADE;
CREATE TABLE mbiz.pozycja_zamowienia (
    id serial PRIMARY KEY, zam_id integer, art_id integer, ilosc numeric(14,3) DEFAULT 0, ilosc_zamowiona numeric(14,3) DEFAULT 0,
    ilosc_zrealizowana numeric(14,3) DEFAULT 0, ilosc_zamowiona_mp numeric(14,3), cena numeric(14,4) DEFAULT 0, cena_zakupu numeric(14,4) DEFAULT 0,
    status integer DEFAULT 0, zrodlo varchar(10), uzyt_id integer, uzyt_id_rzo integer, uwagi varchar(1000), zastepnik_id integer
);

DROP TABLE IF EXISTS mbiz.zamowienie CASCADE;
CREATE TABLE mbiz.zamowienie (
    zam_id serial PRIMARY KEY, kontr_id integer, kontr_id_zam integer, numer varchar(50), data_utworzenia timestamp, data_wystawienia timestamp, data_wyslania timestamp,
    uzyt_id integer, guid varchar(100), status_zamowienia integer DEFAULT 0, status_realizacji varchar(1) DEFAULT 'N', filia_id integer,
    specjalne varchar(1) DEFAULT 'N', netto numeric(14,2) DEFAULT 0, wartosc numeric(14,2) DEFAULT 0, realizacja_procentowo numeric(8,2) DEFAULT 0,
    eksport varchar(1) DEFAULT 'N', dostnumery_id integer, uwagi varchar(1000), edycja_id integer
);

DROP TABLE IF EXISTS mbiz.faktura_bonusowa CASCADE;
CREATE TABLE mbiz.faktura_bonusowa (
    faktura_bonusowa_id serial PRIMARY KEY, nazwa_faktury varchar(100), prog_id integer, data_utworzenia timestamp DEFAULT current_timestamp,
    rabat_okres_poczatkowy timestamp, rabat_okres_koncowy timestamp, wartosc_netto numeric(14,2) DEFAULT 0, vat numeric(6,2) DEFAULT 0
);

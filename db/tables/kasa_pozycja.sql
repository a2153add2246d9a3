DROP TABLE IF EXISTS mbiz.kasa_pozycja CASCADE;
CREATE TABLE mbiz.kasa_pozycja (
    poz_id serial PRIMARY KEY, dok_id integer, doksp_id integer, opis text, wartosc numeric(14,2) DEFAULT 0, poz_numer integer, status_poz varchar(1) DEFAULT 'W'
);

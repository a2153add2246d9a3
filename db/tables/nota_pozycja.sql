DROP TABLE IF EXISTS mbiz.nota_pozycja CASCADE;
CREATE TABLE mbiz.nota_pozycja (
    nota_poz_id serial PRIMARY KEY, poz_id integer, kwota numeric(14,2), status varchar(1) DEFAULT 'W'
);

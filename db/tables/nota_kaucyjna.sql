DROP TABLE IF EXISTS mbiz.nota_kaucyjna CASCADE;
CREATE TABLE mbiz.nota_kaucyjna (
    nota_id serial PRIMARY KEY, doksp_id integer, numer varchar(40), rodzaj varchar(1), status varchar(1), nr_sposobu_platnosci integer, wartosc numeric(14,2)
);

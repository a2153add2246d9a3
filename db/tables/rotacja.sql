DROP TABLE IF EXISTS mbiz.rotacja CASCADE;
CREATE TABLE mbiz.rotacja (
    rot_id serial PRIMARY KEY,
    grupa_id integer,
    nazwa_rotacji varchar(100),
    wartosc_domyslna numeric(9,2),
    rodzic_id integer,
    min_marza numeric(9,2), przedzial_cenowy_id integer
);

DROP TABLE IF EXISTS mbiz.artykul_numer CASCADE;
CREATE TABLE mbiz.artykul_numer (
    art_id integer, numer varchar(60), rodzaj integer
);

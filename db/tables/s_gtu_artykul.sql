DROP TABLE IF EXISTS mbiz.s_gtu_artykul CASCADE;
CREATE TABLE mbiz.s_gtu_artykul (
    kod varchar(20), opis varchar(250), id serial PRIMARY KEY
);

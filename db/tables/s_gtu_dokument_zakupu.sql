DROP TABLE IF EXISTS mbiz.s_gtu_dokument_zakupu CASCADE;
CREATE TABLE mbiz.s_gtu_dokument_zakupu (
    kod varchar(20), opis varchar(250), id serial PRIMARY KEY
);

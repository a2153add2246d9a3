DROP TABLE IF EXISTS mbiz.poz_zrodlo_zestaw CASCADE;
CREATE TABLE mbiz.poz_zrodlo_zestaw (
    zest_id integer,
    pozzr_id integer,
    art_id integer
);

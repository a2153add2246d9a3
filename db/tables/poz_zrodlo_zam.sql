DROP TABLE IF EXISTS mbiz.poz_zrodlo_zam CASCADE;
CREATE TABLE mbiz.poz_zrodlo_zam (
    pozzam_id integer, pozpz_id integer
);

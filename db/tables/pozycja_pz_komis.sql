DROP TABLE IF EXISTS mbiz.pozycja_pz_komis CASCADE;
CREATE TABLE mbiz.pozycja_pz_komis (
    poz_id_org integer, pozzr_id integer
);

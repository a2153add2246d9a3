DROP TABLE IF EXISTS mbiz.pozycja_dostawa_ceny_zbytu CASCADE;
CREATE TABLE mbiz.pozycja_dostawa_ceny_zbytu (
    poz_id integer, doksp_id integer, cena_zbytu numeric(14,4)
);

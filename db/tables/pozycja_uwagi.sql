DROP TABLE IF EXISTS mbiz.pozycja_uwagi CASCADE;
CREATE TABLE mbiz.pozycja_uwagi (
    poz_id integer, uwagi text
);

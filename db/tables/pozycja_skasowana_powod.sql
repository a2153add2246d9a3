DROP TABLE IF EXISTS mbiz.pozycja_skasowana_powod CASCADE;
CREATE TABLE mbiz.pozycja_skasowana_powod (
    poz_id integer, powod varchar(500)
);

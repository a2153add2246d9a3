DROP TABLE IF EXISTS mbiz.pozycja_guid_xparts CASCADE;
CREATE TABLE mbiz.pozycja_guid_xparts (
    poz_id integer, guid varchar(100)
);

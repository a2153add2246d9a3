DROP TABLE IF EXISTS mbiz.mupa_skan CASCADE;
DROP SEQUENCE IF EXISTS mbiz.seq_mupa_skan;
CREATE SEQUENCE mbiz.seq_mupa_skan;
CREATE TABLE mbiz.mupa_skan (
    skan_id integer PRIMARY KEY DEFAULT nextval('mbiz.seq_mupa_skan'),
    poz_id integer,
    ilosc numeric,
    uzyt_id integer,
    data_skan timestamp
);

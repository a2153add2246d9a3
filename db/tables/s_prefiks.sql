DROP TABLE IF EXISTS mbiz.s_prefiks CASCADE;
CREATE TABLE mbiz.s_prefiks (
    prefiks varchar(20), nazwa varchar(200), aktywny varchar(1) DEFAULT 'T', przelicznik numeric(12,4) DEFAULT 1, bez_kontroli_ceny varchar(1) DEFAULT 'N', marza numeric(8,2) DEFAULT 0,
    oferowany varchar(1) DEFAULT 'T', pref_id serial, zdjecia_lokalizacja varchar(250), wlasnosc varchar(1)
);

DROP TABLE IF EXISTS mbiz.pozycja_wz_zwrot CASCADE;
CREATE TABLE mbiz.pozycja_wz_zwrot (
    poz_id integer, ilosc_zwracana numeric(14,3), uzyt_id integer, data timestamp
);

DROP TABLE IF EXISTS mbiz.pozycje_ph_zwroty CASCADE;
CREATE TABLE mbiz.pozycje_ph_zwroty (
    poz_id integer, poz_zwr_id_mp integer, status varchar(10), ilosc numeric(14,3), wzd_id integer, nr_faktury_dostawcy varchar(100),
    protokol_id integer, regeneracja boolean DEFAULT false, kontr_id integer
);

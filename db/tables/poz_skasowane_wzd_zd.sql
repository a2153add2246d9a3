DROP TABLE IF EXISTS mbiz.poz_skasowane_wzd_zd CASCADE;
CREATE TABLE mbiz.poz_skasowane_wzd_zd (
    poz_id integer, art_id integer, ilosc numeric(14,4), numer_wzd varchar(100), numer_zd varchar(100), data_skasowania timestamp, uzyt_id_skasowal integer, numer_pz varchar(100), kontr_id integer, uwagi text, uzyt_id integer
);

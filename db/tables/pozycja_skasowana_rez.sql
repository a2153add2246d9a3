DROP TABLE IF EXISTS mbiz.pozycja_skasowana_rez CASCADE;
CREATE TABLE mbiz.pozycja_skasowana_rez (
    poz_id integer, art_id integer, ilosc numeric(14,4), dokmag_id integer, kontr_id integer, uzyt_id integer, uzyt_id_skasowal integer, data_skasowania timestamp
);

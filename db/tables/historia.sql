DROP TABLE IF EXISTS mbiz.historia CASCADE;
DROP SEQUENCE IF EXISTS mbiz.historia_hist_id_seq;
CREATE SEQUENCE mbiz.historia_hist_id_seq;
CREATE TABLE mbiz.historia (
    hist_id integer PRIMARY KEY DEFAULT nextval('mbiz.historia_hist_id_seq'), uzyt_id integer, czas_zmiany timestamp, nr_tabeli integer, klucz integer
);

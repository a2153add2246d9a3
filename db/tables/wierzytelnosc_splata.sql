DROP TABLE IF EXISTS mbiz.wierzytelnosc_splata CASCADE;
CREATE TABLE mbiz.wierzytelnosc_splata (
    splata_id serial PRIMARY KEY, wierz_id integer, data_splaty timestamp, wartosc numeric(14,2), wartosc_pln numeric(14,2), import varchar(1) DEFAULT 'N',
    uzyt_id integer, nr_sposobu_platnosci integer, status varchar(1) DEFAULT 'W', uzyt_id_skasowal integer, data_skasowania timestamp
);

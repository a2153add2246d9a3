DROP TABLE IF EXISTS mbiz.remanent_cz_skan CASCADE;
CREATE TABLE mbiz.remanent_cz_skan (
    rskan_id serial PRIMARY KEY,
    art_id integer, lokalizacja_id integer, uzyt_id integer, ilosc numeric(14,4) DEFAULT 0, data_wprowadzenia timestamp DEFAULT now()
);

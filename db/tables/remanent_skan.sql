DROP TABLE IF EXISTS mbiz.remanent_skan CASCADE;
CREATE TABLE mbiz.remanent_skan (
    rskan_id serial PRIMARY KEY,
    rs_id integer, uzyt_id integer, lokalizacja_id integer, ilosc numeric(14,4) DEFAULT 0, data timestamp DEFAULT now()
);

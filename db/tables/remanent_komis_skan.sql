DROP TABLE IF EXISTS mbiz.remanent_komis_skan CASCADE;
CREATE TABLE mbiz.remanent_komis_skan (
    rks_id serial PRIMARY KEY,
    rk_id integer, uzyt_id integer, ilosc numeric(14,4) DEFAULT 0, data timestamp DEFAULT now()
);

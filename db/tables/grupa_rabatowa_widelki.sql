DROP TABLE IF EXISTS mbiz.grupa_rabatowa_widelki CASCADE;
CREATE TABLE mbiz.grupa_rabatowa_widelki (
    widelki_id serial PRIMARY KEY,
    data jsonb,
    minimum numeric(9,2),
    maximum numeric(9,2),
    last_modified timestamp DEFAULT now()
);

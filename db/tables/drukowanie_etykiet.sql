DROP TABLE IF EXISTS mbiz.drukowanie_etykiet CASCADE;
CREATE TABLE mbiz.drukowanie_etykiet (
    id serial PRIMARY KEY, uzyt_id integer, art_id integer, ilosc integer DEFAULT 1, data timestamp DEFAULT current_timestamp
);

DROP TABLE IF EXISTS mbiz.obiady CASCADE;
CREATE TABLE mbiz.obiady (
    ob_id serial PRIMARY KEY, data timestamp, ilosc integer DEFAULT 0, cena numeric(12,2)
);

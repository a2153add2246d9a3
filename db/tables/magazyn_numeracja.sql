DROP TABLE IF EXISTS mbiz.magazyn_numeracja CASCADE;
CREATE TABLE mbiz.magazyn_numeracja (
    dok varchar(10) PRIMARY KEY, numer integer DEFAULT 0, data timestamp DEFAULT current_timestamp
);

DROP TABLE IF EXISTS mbiz.kasa_numeracja CASCADE;
CREATE TABLE mbiz.kasa_numeracja (
    dok varchar(20), numer integer DEFAULT 0, data timestamp
);

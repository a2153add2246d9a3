DROP TABLE IF EXISTS mbiz.log_bledow CASCADE;
CREATE TABLE mbiz.log_bledow (
    funkcja varchar(500),
    opis text,
    data timestamp
);

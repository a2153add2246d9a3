DROP TABLE IF EXISTS mbiz.log_operacji CASCADE;
CREATE TABLE mbiz.log_operacji (
    funkcja varchar(500),
    opis text,
    rodzaj varchar(20),
    data timestamp
);

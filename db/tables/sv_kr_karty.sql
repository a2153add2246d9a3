DROP TABLE IF EXISTS mbiz.sv_kr_karty CASCADE;
CREATE TABLE mbiz.sv_kr_karty (
    karta_id serial PRIMARY KEY,
    numer_reklamacji_karty varchar(50)
);

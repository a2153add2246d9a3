DROP TABLE IF EXISTS mbiz.mblog CASCADE;
CREATE TABLE mbiz.mblog (
    idlog serial PRIMARY KEY, uzyt_id integer, pc varchar(100), data_zalogowania timestamp DEFAULT current_timestamp, data_wylogowania timestamp
);

DROP TABLE IF EXISTS mbiz.mb_zalogowani CASCADE;
CREATE TABLE mbiz.mb_zalogowani (
    uzyt_id integer, uzytkownik varchar(120), pc varchar(100), guid varchar(60), data_zalogowania timestamp DEFAULT current_timestamp
);

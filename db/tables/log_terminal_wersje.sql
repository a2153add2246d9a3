DROP TABLE IF EXISTS mbiz.log_terminal_wersje CASCADE;
CREATE TABLE mbiz.log_terminal_wersje (
    aktualizacja_id serial PRIMARY KEY, wersja_id integer, adres_ip varchar(50), pc varchar(100), data_aktualizacji timestamp DEFAULT current_timestamp,
    zaktualizowano varchar(1)
);

DROP TABLE IF EXISTS mbiz.terminal_wersje CASCADE;
CREATE TABLE mbiz.terminal_wersje (
    wersja_id serial PRIMARY KEY, aplikacja varchar(100), nr_wersji varchar(40), sciezka_do_wersji varchar(500), data_wersji timestamp DEFAULT current_timestamp,
    zaktualizowano varchar(1) DEFAULT 'N'
);

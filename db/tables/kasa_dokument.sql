DROP TABLE IF EXISTS mbiz.kasa_dokument CASCADE;
CREATE TABLE mbiz.kasa_dokument (
    dok_id serial PRIMARY KEY, rap_id integer, rapwew_id integer, dok_numer integer, numer varchar(60), data_wystawienia timestamp, kontr_id integer, uzyt_id integer,
    rodzaj varchar(1), wartosc numeric(14,2) DEFAULT 0, status_dok varchar(1) DEFAULT 'W', stan_wydruku varchar(1) DEFAULT 'N', uwagi text
);

DROP TABLE IF EXISTS mbiz.zaliczka CASCADE;
CREATE TABLE mbiz.zaliczka (
    id serial PRIMARY KEY, poz_id integer, wartosc numeric(14,2), uzyt_id integer, kontr_id integer, art_id integer,
    data_utworzenia timestamp DEFAULT current_timestamp, rozliczona varchar(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.kolejka_wydruku CASCADE;
CREATE TABLE mbiz.kolejka_wydruku (
    druk_id serial PRIMARY KEY, dok_id integer, rodzaj_dokumentu varchar(5), pc_id varchar(100), stan_przed varchar(1), stan_po varchar(1), uzyt_id integer, data_wprowadzenia timestamp, rodzaj_wydruku varchar(5), status varchar(1) DEFAULT 'N', znacznik varchar(5), filia_id integer, druk_pdf varchar(250), nazwa_dokumentu varchar(120), opis text, priorytet integer
);

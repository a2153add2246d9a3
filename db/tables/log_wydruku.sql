DROP TABLE IF EXISTS mbiz.log_wydruku CASCADE;
CREATE TABLE mbiz.log_wydruku (
    druk_id integer, nazwa_dokumentu varchar(120), dok_id integer, uzyt_id integer, rodzaj_dokumentu varchar(5), pc_id varchar(100), data_wydruku timestamp,
    rodzaj_wydruku varchar(5), stan_przed varchar(1), stan_po varchar(1), znacznik varchar(5), filia_id integer
);

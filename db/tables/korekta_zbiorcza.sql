DROP TABLE IF EXISTS mbiz.korekta_zbiorcza CASCADE;
CREATE TABLE mbiz.korekta_zbiorcza (
    zbiorcza_id serial PRIMARY KEY,
    numer varchar(40), rodzaj_zb varchar(1), status varchar(1), data_wystawienia timestamp DEFAULT current_timestamp, termin_platnosci timestamp,
    kontr_id integer, kontr_skrot varchar(30), nr_waluty integer, nr_sposobu_platnosci integer, uzyt_id integer, nr_faktora integer, filia_id integer,
    skonto_terminowe varchar(1), rodzaj_kraj varchar(1), netto numeric(14,2) DEFAULT 0, vat numeric(14,2) DEFAULT 0, netto_pln numeric(14,2) DEFAULT 0,
    vat_pln numeric(14,2) DEFAULT 0, stan_wydrukowania varchar(1) DEFAULT 'N', uwagi text DEFAULT '', drukowanie_uwag varchar(1) DEFAULT 'N', edycja_id integer
);

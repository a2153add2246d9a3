DROP TABLE IF EXISTS mbiz.s_adnotacja CASCADE;
CREATE TABLE mbiz.s_adnotacja (
    adn_id serial PRIMARY KEY, nazwa varchar(100), tekst text, aktywna varchar(1) DEFAULT 'T', domyslnie_do_faktury varchar(1) DEFAULT 'N', domyslnie_do_wz varchar(1) DEFAULT 'N', domyslnie_do_eksportowej varchar(1) DEFAULT 'N', domyslnie_do_proformy varchar(1) DEFAULT 'N', skonto_terminowe varchar(1) DEFAULT 'N', kontr_id integer, nr_waluty integer, domyslnie_do_przed_proces varchar(1) DEFAULT 'N', domyslnie_do_przypomnienia_zadluzenia varchar(1) DEFAULT 'N', taxfree_stopka varchar(1) DEFAULT 'N', splitpayment_wartosc numeric(14,2) DEFAULT 0,
    splitpayment_pln varchar(1) DEFAULT 'N',
    splitpayment_waluta varchar(1) DEFAULT 'N'
);

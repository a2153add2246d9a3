DROP TABLE IF EXISTS mbiz.s_filia CASCADE;
CREATE TABLE mbiz.s_filia (
    filia_id integer PRIMARY KEY,
    num_id integer,
    komis char(1) DEFAULT 'N',
    nazwa varchar(100),
    skrot_katalog varchar(20),
    centrala char(1) DEFAULT 'N',
    ulica varchar(100),
    ulica_bez_numeru varchar(100),
    nr_domu varchar(20),
    nr_lokalu varchar(20),
    kod varchar(10),
    poczta varchar(50),
    miasto varchar(50),
    gmina varchar(50),
    powiat varchar(50),
    wojewodztwo varchar(50),
    kraj varchar(50),
    nip varchar(20),
    regon varchar(20),
    kod_us varchar(10),
    email varchar(100),
    skrot varchar(20), kasa_id integer, filia_id_nadrzedna integer, zamowienie_od time, zamowienie_do time, weekend_zamowienie_od time, weekend_zamowienie_do time, zamowienie_stan_godzina time, zamowienie_brak_stanu_godzina time, obsluga_magazyn varchar(1) DEFAULT 'N', lp_bez_obsl_mag varchar(1) DEFAULT 'N', rozdzielanie_wz_obsluga_magazynowa varchar(1) DEFAULT 'N', obsluga_zamawiania_godzinowego varchar(1) DEFAULT 'N', rachunek varchar(60),
    nr_telefonu varchar(30), bank varchar(100), info_punkt varchar(500),
    kontrola_dostaw_skan varchar(1) DEFAULT 'N', fax varchar(30), www varchar(120), kasy_stanowiskowe varchar(1) DEFAULT 'N', automat_wz varchar(1) DEFAULT 'N',
    pobieranie_wz_komis varchar(1) DEFAULT 'N', skanowanie_wz_wlaczone varchar(1) DEFAULT 'N'
);
-- new branch ids (SVUzytkownik.ZapiszFilie)
DROP SEQUENCE IF EXISTS mbiz.s_filia_filia_id_seq;
CREATE SEQUENCE mbiz.s_filia_filia_id_seq;

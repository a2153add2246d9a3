DROP TABLE IF EXISTS mbiz.dokument_mag CASCADE;
-- The first 44 columns keep the order that SVReklamacjeRynek.CreateNewWzDDocument copies a row in
-- ("insert into dokument_mag select ..." without a column list); add new columns at the end.
CREATE TABLE mbiz.dokument_mag (
    dokmag_id serial PRIMARY KEY, rodzaj varchar(1), status varchar(1), numer varchar(40),
    data_wprowadzenia timestamp DEFAULT current_timestamp, stan_wydrukowania varchar(1) DEFAULT 'N', uwagi text DEFAULT '', drukowanie_uwag varchar(1) DEFAULT 'N', uzyt_id integer,
    data_modyfikacji timestamp, kurs numeric(14,4) DEFAULT 1, kontr_id integer, netto numeric(14,2) DEFAULT 0, vat numeric(14,2) DEFAULT 0, nr_waluty integer,
    przesunieta varchar(1), nr_magazynu integer, data_wystawienia timestamp DEFAULT current_timestamp, nr_dok_powiazanego varchar(40), id_tabeli_kursu integer,
    nr_zlecenia varchar(60), docelowo varchar(1), dok_sprzedazy varchar(1), skonto numeric(8,2) DEFAULT 0, edycja_id integer, filia_id integer,
    znacznik_mag integer DEFAULT 0, nr_fakt_dostawcy varchar(60), sposob_przelicz varchar(1), kontr_skrot varchar(30), aktualizacja_pz varchar(3),
    marza numeric(14,2), narzut numeric(14,2), odbiorca_id integer, trasa varchar(200), dok_sprzedazy_fgn varchar(40), numer_rz varchar(40),
    zbiorcze_wydanie varchar(1) DEFAULT 'N', utworzyl_id integer, kwota_pozostala numeric(14,2) DEFAULT 0, aktualizacja_cen varchar(1), pzk_plus varchar(1),
    trasa_odbior varchar(200), priorytet_id integer,
    podtyp varchar(1), data_transakcji timestamp, netto_pln numeric(14,2), vat_pln numeric(14,2), nr_sposobu_platnosci integer, termin_platnosci timestamp,
    id_powiazanego integer, zafiskalizowany varchar(1) DEFAULT 'N', sprawdzona_mag varchar(1) DEFAULT 'N', sprawdzona_pm varchar(1) DEFAULT 'N',
    pomijany_rotacja varchar(1) DEFAULT 'N', external_id varchar(100)
);
-- Partial inventory links warehouse (dokmag_id) and sales (doksp_id) documents by id alone
-- (remanent_cz_dokumenty_powiazanie.dokument_id), so the two id ranges must not meet.
ALTER SEQUENCE mbiz.dokument_mag_dokmag_id_seq RESTART WITH 50000000;

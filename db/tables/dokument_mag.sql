DROP TABLE IF EXISTS mbiz.dokument_mag CASCADE;
CREATE TABLE mbiz.dokument_mag (
    dokmag_id serial PRIMARY KEY,
    kontr_id integer, kontr_skrot varchar(30), numer varchar(40), rodzaj varchar(1), status varchar(1), podtyp varchar(1),
    data_wystawienia timestamp DEFAULT current_timestamp, data_transakcji timestamp, data_wprowadzenia timestamp DEFAULT current_timestamp, data_modyfikacji timestamp,
    nr_waluty integer, kurs numeric(14,4) DEFAULT 1, id_tabeli_kursu integer, skonto numeric(8,2) DEFAULT 0, netto numeric(14,2) DEFAULT 0, vat numeric(14,2) DEFAULT 0,
    netto_pln numeric(14,2), vat_pln numeric(14,2), marza numeric(14,2), narzut numeric(14,2), nr_sposobu_platnosci integer, termin_platnosci timestamp,
    uwagi text DEFAULT '', drukowanie_uwag varchar(1) DEFAULT 'N', uzyt_id integer, utworzyl_id integer, edycja_id integer, filia_id integer, nr_magazynu integer,
    nr_dok_powiazanego varchar(40), nr_fakt_dostawcy varchar(60), id_powiazanego integer, docelowo varchar(1), dok_sprzedazy varchar(1),
    stan_wydrukowania varchar(1) DEFAULT 'N', zafiskalizowany varchar(1) DEFAULT 'N', sposob_przelicz varchar(1),
    sprawdzona_mag varchar(1) DEFAULT 'N', sprawdzona_pm varchar(1) DEFAULT 'N', trasa_odbior varchar(200), pomijany_rotacja varchar(1) DEFAULT 'N',
    nr_zlecenia varchar(60), znacznik_mag integer DEFAULT 0, zbiorcze_wydanie varchar(1) DEFAULT 'N', priorytet_id integer, dok_sprzedazy_fgn varchar(40),
    kwota_pozostala numeric(14,2) DEFAULT 0, external_id varchar(100),
    aktualizacja_pz varchar(3)
);

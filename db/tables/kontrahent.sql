DROP TABLE IF EXISTS mbiz.kontrahent CASCADE;
CREATE TABLE mbiz.kontrahent (
    kontr_id serial PRIMARY KEY,
    skrot varchar(30), nazwa varchar(250), fiks varchar(20), nr_cyvedor varchar(20), nip varchar(30), nipx varchar(30), regon varchar(20),
    aktywny varchar(1) DEFAULT 'T', typ integer DEFAULT 2, filia_id integer, filia_glowna varchar(1) DEFAULT 'N', centrala varchar(1) DEFAULT 'N',
    miejscowosc varchar(100), kod varchar(20), ulica_nr varchar(150), nr_mieszkania varchar(20), panstwo varchar(60), wojewodztwo varchar(60), region varchar(60),
    telefon varchar(60), fax varchar(60), email_1 varchar(120), email_2 varchar(120), www varchar(120),
    f_nazwa varchar(250), f_miejscowosc varchar(100), f_kod varchar(20), f_ulica_nr varchar(150), f_panstwo varchar(60),
    d_nazwa varchar(250), d_miejscowosc varchar(100), d_kod varchar(20), d_ulica_nr varchar(150), d_panstwo varchar(60),
    trasa_kod varchar(20), trasa_m varchar(20), trasa varchar(20), priorytet integer, potencjal varchar(30),
    rodzaj_kraj varchar(1) DEFAULT 'K', nr_waluty integer DEFAULT 1, nr_sposobu_platnosci integer, nr_faktora integer, nr_obslugi integer,
    nr_profilu_rabat integer, spolkaid integer DEFAULT 0, numer_konta varchar(60),
    termin_platnosci integer DEFAULT 0, rodzaj_terminu_platnosci varchar(1) DEFAULT 'D', miesiac_platnosci integer DEFAULT 0, dzien_platnosci integer DEFAULT 0,
    skonto numeric(12,2) DEFAULT 0, uwagi text, uwagi_do_faktur text, uwagi_na_fakturze varchar(1) DEFAULT 'N', uwagi_na_wz varchar(1) DEFAULT 'N',
    dokument_sprzedazy varchar(1), domyslny_dokument varchar(1), odbior_osobisty varchar(1) DEFAULT 'N', tylko_doksp varchar(1) DEFAULT 'N', nie_istnieje varchar(1) DEFAULT 'N',
    blokada_sprzedazy varchar(2) DEFAULT 'NN', blokada_nip varchar(1) DEFAULT 'N', rodzaj_blokady varchar(1) DEFAULT 'U', rodzaj_odblokowania varchar(1), data_odblokowania timestamp,
    wz_do_blokady varchar(1) DEFAULT 'N', max_przeterminowanie_faktury numeric(12,2) DEFAULT 0, max_przeterminowanie_wz numeric(12,2) DEFAULT 0, max_kwota_niesplacona numeric(14,2) DEFAULT 0,
    wyliczanie_ujemnego_rabatu varchar(1) DEFAULT 'N', mpf varchar(1) DEFAULT 'N', gp varchar(1) DEFAULT 'N', kontr_fk varchar(30), profiauto varchar(60), pin varchar(20),
    motoprofit varchar(30), motoprofitsegment varchar(30), motoprofitmnoznik numeric(12,4), kolor_id integer, edycja_id integer, uzyt_id integer,
    data_zalozenia timestamp DEFAULT current_timestamp, data_modyfikacji timestamp, record_update integer DEFAULT 0,
    min_logistyczne numeric(14,2) DEFAULT 0, pobieranie_faktur_data timestamp, priorytet_id integer, powiat varchar(60),
    mailowanie_wz varchar(1) DEFAULT 'N', sprzedaz_nieoferowanych varchar(1) DEFAULT 'N', zbiorcze_wydanie varchar(1) DEFAULT 'N',
    skonto_internet numeric(8,2) DEFAULT 0, automatycznie_wystaw_wz_z_rezerw_internet varchar(1) DEFAULT 'N',
    nr_zr varchar(30), nr_dostawcy varchar(30), rodzaj_wydruku_wz varchar(1), adres_dostawy_na_wz varchar(1) DEFAULT 'N'
);
-- ids of customers registered from the web shop (SVPartsMarket), kept apart from the serial's range
DROP SEQUENCE IF EXISTS mbiz.seq_kontrahent;
CREATE SEQUENCE mbiz.seq_kontrahent START 500000;

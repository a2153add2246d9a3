DROP TABLE IF EXISTS mbiz.wierzytelnosc CASCADE;
CREATE TABLE mbiz.wierzytelnosc (
    wierz_id serial PRIMARY KEY, doksp_id integer, nota_id integer, zbiorcza_id integer, kontr_id integer, kontr_fiks varchar(20), kontr_nip varchar(30), kontr_skrot varchar(30),
    numer varchar(60), data_wystawienia timestamp, termin_platnosci timestamp, typ varchar(1), rodzaj varchar(1), uwagi text,
    wartosc numeric(14,2) DEFAULT 0, wartoscpln numeric(14,2) DEFAULT 0, netto numeric(14,2), wartosc_vat numeric(14,2),
    splacona varchar(1) DEFAULT 'N', splacona_kwota numeric(14,2) DEFAULT 0, splacona_kwota_pln numeric(14,2) DEFAULT 0, data_splaty timestamp,
    import varchar(1) DEFAULT 'N', nr_fakt_dostawcy varchar(60), filia_id integer, nr_sposobu_platnosci integer, numer_przewozowy varchar(60), status varchar(1)
);

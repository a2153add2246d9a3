DROP TABLE IF EXISTS mbiz.dokument_mag_koszyk CASCADE;
CREATE TABLE mbiz.dokument_mag_koszyk (
    guid varchar(64), dokmag_rez_id integer, dokmag_wz_id integer, zamowione varchar(1) DEFAULT 'N', kontr_id integer,
    f_adres_id integer, d_adres_id integer, czy_fa_papierowa varchar(1), osoba_prywatna varchar(1), skonto numeric, nr_sposobu_platnosci integer
);

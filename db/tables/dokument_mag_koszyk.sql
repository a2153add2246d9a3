DROP TABLE IF EXISTS mbiz.dokument_mag_koszyk CASCADE;
CREATE TABLE mbiz.dokument_mag_koszyk (
    guid varchar(64), dokmag_rez_id integer, dokmag_wz_id integer, zamowione varchar(1) DEFAULT 'N', kontr_id integer
);

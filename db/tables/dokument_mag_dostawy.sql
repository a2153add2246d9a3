DROP TABLE IF EXISTS mbiz.dokument_mag_dostawy CASCADE;
CREATE TABLE mbiz.dokument_mag_dostawy (
    dokmag_id integer, dost_id integer, tr_id integer,
    tr_id_final integer,
    final_date timestamp,
    spodziewany_wyjazd timestamp
);

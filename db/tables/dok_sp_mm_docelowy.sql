DROP TABLE IF EXISTS mbiz.dok_sp_mm_docelowy CASCADE;
CREATE TABLE mbiz.dok_sp_mm_docelowy (
    doksp_id integer PRIMARY KEY, filia_id integer, nr_magazynu integer
);

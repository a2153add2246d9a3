DROP TABLE IF EXISTS mbiz.dokument_sp_dod_sp_platnosci CASCADE;
CREATE TABLE mbiz.dokument_sp_dod_sp_platnosci (
    doksp_id integer, nr_sposobu_platnosci integer, wartosc numeric(14,2)
);

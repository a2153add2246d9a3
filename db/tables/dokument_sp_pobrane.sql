DROP TABLE IF EXISTS mbiz.dokument_sp_pobrane CASCADE;
CREATE TABLE mbiz.dokument_sp_pobrane (
    doksp_id integer, data_pobrania timestamp, ip_pobrania varchar(50), kontr_id integer, status_pob varchar(1)
);

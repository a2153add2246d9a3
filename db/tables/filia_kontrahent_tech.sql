DROP TABLE IF EXISTS mbiz.filia_kontrahent_tech CASCADE;
CREATE TABLE mbiz.filia_kontrahent_tech (
    filia_id integer PRIMARY KEY, filia_id_nadrzedna integer, kontr_id integer
);

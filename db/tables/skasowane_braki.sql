DROP TABLE IF EXISTS mbiz.skasowane_braki CASCADE;
CREATE TABLE mbiz.skasowane_braki (
    art_id integer, ilosc numeric(14,3), pz_id integer, kontr_id integer, data_skasowania timestamp, uzyt_id_skasowal integer, filia_id integer, uwagi text
);

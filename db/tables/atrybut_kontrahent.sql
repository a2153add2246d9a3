DROP TABLE IF EXISTS mbiz.atrybut_kontrahent CASCADE;
CREATE TABLE mbiz.atrybut_kontrahent (
    atryb_id int NOT NULL,
    kontr_id int NOT NULL
);

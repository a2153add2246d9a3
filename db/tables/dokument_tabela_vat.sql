DROP TABLE IF EXISTS mbiz.dokument_tabela_vat CASCADE;
CREATE TABLE mbiz.dokument_tabela_vat (
    doksp_id integer, kurs numeric(14,4), procent_vat numeric(6,2), netto_wal numeric(14,2), vat_wal numeric(14,2), brutto_wal numeric(14,2), netto_pln numeric(14,2), vat_pln numeric(14,2), brutto_pln numeric(14,2)
);

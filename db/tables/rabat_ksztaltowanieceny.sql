DROP TABLE IF EXISTS mbiz.rabat_ksztaltowanieceny CASCADE;
CREATE TABLE mbiz.rabat_ksztaltowanieceny (
    kontr_id integer, nr_grupy_rabatowej jsonb, rabat_procentowy numeric(12,2), kurs_specjalny varchar(1) DEFAULT 'N', dla_podgrup varchar(1) DEFAULT 'N'
);

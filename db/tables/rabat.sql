DROP TABLE IF EXISTS mbiz.rabat CASCADE;
CREATE TABLE mbiz.rabat (
    kontr_id integer, nr_grupy_rabatowej integer, rabat_procentowy numeric(12,2), kurs_specjalny varchar(1) DEFAULT 'N'
);

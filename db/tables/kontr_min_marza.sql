DROP TABLE IF EXISTS mbiz.kontr_min_marza CASCADE;
CREATE TABLE mbiz.kontr_min_marza (
    kontr_id integer, nr_grupy_rabatowej integer, min_marza numeric(12,2), UNIQUE (kontr_id, nr_grupy_rabatowej)
);

DROP TABLE IF EXISTS mbiz.kontr_min_marza_ksztaltowanieceny CASCADE;
CREATE TABLE mbiz.kontr_min_marza_ksztaltowanieceny (
    kontr_id integer, nr_grupy_rabatowej jsonb, min_marza numeric(12,2)
);

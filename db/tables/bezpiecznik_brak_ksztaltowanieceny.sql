DROP TABLE IF EXISTS mbiz.bezpiecznik_brak_ksztaltowanieceny CASCADE;
CREATE TABLE mbiz.bezpiecznik_brak_ksztaltowanieceny (
    kontr_id integer, nr_grupy_rabatowej jsonb
);

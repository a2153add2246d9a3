DROP TABLE IF EXISTS mbiz.bezpiecznik_brak CASCADE;
CREATE TABLE mbiz.bezpiecznik_brak (
    kontr_id integer,
    nr_grupy_rabatowej integer
);

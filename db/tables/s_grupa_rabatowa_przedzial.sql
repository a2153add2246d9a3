DROP TABLE IF EXISTS mbiz.s_grupa_rabatowa_przedzial CASCADE;
CREATE TABLE mbiz.s_grupa_rabatowa_przedzial (
    nr_grupy_rabatowej integer, cena_od numeric(14,4), cena_do numeric(14,4)
);

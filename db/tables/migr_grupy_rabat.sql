DROP TABLE IF EXISTS mbiz.migr_grupy_rabat CASCADE;
CREATE TABLE mbiz.migr_grupy_rabat (
    nr_grupy_rabatowej integer, nr_grupy_rabatowej_ks integer
);

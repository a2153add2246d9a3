DROP TABLE IF EXISTS mbiz.rabat_profil CASCADE;
CREATE TABLE mbiz.rabat_profil (
    nr_profilu integer, nr_grupy_rabatowej integer, wartosc numeric(8,2) DEFAULT 0
);

DROP TABLE IF EXISTS mbiz.artykul_zestaw CASCADE;
CREATE TABLE mbiz.artykul_zestaw (
    zest_id integer, art_id integer, ilosc numeric(14,3) DEFAULT 1
);

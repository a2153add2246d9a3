DROP TABLE IF EXISTS mbiz.bo_pozycje CASCADE;
CREATE TABLE mbiz.bo_pozycje (
    art_id integer, nr_magazynu integer, cena numeric(14,4), ilosc numeric(14,3)
);

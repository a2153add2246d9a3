DROP TABLE IF EXISTS mbiz.pozycja_do_rezerwacji_tech CASCADE;
CREATE TABLE mbiz.pozycja_do_rezerwacji_tech (
    doksp_id integer, poz_id integer, filia_id integer, nr_magazynu integer, uzyt_id integer, art_id integer, ilosc numeric(14,4), cena numeric(14,4), zmieniona_nazwa varchar(250), rabat_procentowy numeric(8,2)
);

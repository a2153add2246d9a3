DROP TABLE IF EXISTS mbiz.pozycja_zamowienia_odp CASCADE;
CREATE TABLE mbiz.pozycja_zamowienia_odp (
    zam_id integer, pozycja_id integer, magazyn_zrodlowy_nazwa varchar(100), centrala varchar(1), czy_aktywny varchar(1), czy_istnieje varchar(1), ilosc numeric(14,3)
);

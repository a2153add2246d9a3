DROP TABLE IF EXISTS mbiz.grupy_rabatowe_informacje CASCADE;
CREATE TABLE mbiz.grupy_rabatowe_informacje (
    kontr_id integer,
    profil_no integer,
    nr_grupy_rabatowej jsonb,
    domyslna_wartosc_dla_podgrup varchar(1)
);

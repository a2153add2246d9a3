DROP TABLE IF EXISTS mbiz.historia_stanu_lokalizacji_artykulu CASCADE;
CREATE TABLE mbiz.historia_stanu_lokalizacji_artykulu (
    id serial PRIMARY KEY,
    artykul_id integer,
    magazyn_id integer,
    uzytkownik_id integer,
    lokalizacja_id integer,
    poprzednia_ilosc numeric(14,4),
    nowa_ilosc numeric(14,4),
    lokalizacja_domyslna_id integer,
    data_zmiany timestamp DEFAULT now(),
    status varchar(2) DEFAULT 'AA'
);

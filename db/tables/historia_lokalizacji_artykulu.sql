DROP TABLE IF EXISTS mbiz.historia_lokalizacji_artykulu CASCADE;
CREATE TABLE mbiz.historia_lokalizacji_artykulu (
    id serial PRIMARY KEY,
    artykul_id integer,
    magazyn_id integer,
    uzytkownik_id integer,
    poprzednia_lokalizacja_id integer,
    nowa_lokalizacja_id integer,
    lokalizacja_zamknieta boolean DEFAULT false,
    lokalizacja_domyslna_id integer,
    data_zmiany timestamp DEFAULT now()
);

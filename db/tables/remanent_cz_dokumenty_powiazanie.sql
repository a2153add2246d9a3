DROP TABLE IF EXISTS mbiz.remanent_cz_dokumenty_powiazanie CASCADE;
CREATE TABLE mbiz.remanent_cz_dokumenty_powiazanie (
    id serial PRIMARY KEY,
    lokalizacja_id integer, dokument_id integer, rodzaj_dokumentu varchar(1), data timestamp DEFAULT now()
);

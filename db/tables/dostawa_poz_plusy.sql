DROP TABLE IF EXISTS mbiz.dostawa_poz_plusy CASCADE;
CREATE TABLE mbiz.dostawa_poz_plusy (
    plus_id serial PRIMARY KEY, ilosc numeric(14,3), opis text, doksp_id integer, paleta_dost_id integer
);

DROP TABLE IF EXISTS mbiz.magazyn_lista_przewozowa CASCADE;
CREATE TABLE mbiz.magazyn_lista_przewozowa (
    doklp_id serial PRIMARY KEY, numer varchar(40), data_utworzenia timestamp, uzyt_id integer, tr_id integer, rodzaj varchar(1), filia_id integer,
    wartosc numeric(14,2), uwagi text, znacznik varchar(1)
);

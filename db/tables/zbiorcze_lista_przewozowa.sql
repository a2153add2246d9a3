DROP TABLE IF EXISTS mbiz.zbiorcze_lista_przewozowa CASCADE;
CREATE TABLE mbiz.zbiorcze_lista_przewozowa (
    doklp_id serial PRIMARY KEY,
    numer varchar(50),
    trasa varchar(50),
    numer_cmr varchar(50),
    data_utworzenia timestamp DEFAULT now(),
    data_zamkniecia timestamp
);

DROP TABLE IF EXISTS mbiz.s_szablony CASCADE;
CREATE TABLE mbiz.s_szablony (
    szablon_id integer PRIMARY KEY, rodzaj_dokumentu varchar(5), znacznik varchar(5), glowny varchar(1) DEFAULT 'T', szablon_id_d integer, tabela_id integer, nazwa varchar(120)
);

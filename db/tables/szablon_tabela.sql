DROP TABLE IF EXISTS mbiz.szablon_tabela CASCADE;
CREATE TABLE mbiz.szablon_tabela (
    tabela_id integer PRIMARY KEY, nazwa_tabela varchar(60), nazwa_numer varchar(60), nazwa_dok_id varchar(60)
);

DROP TABLE IF EXISTS mbiz.h_tabele CASCADE;
CREATE TABLE mbiz.h_tabele (
    nr_tabeli integer PRIMARY KEY, nazwa varchar(60), h_nazwa varchar(60)
);

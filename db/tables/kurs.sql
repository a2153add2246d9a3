DROP TABLE IF EXISTS mbiz.kurs CASCADE;
CREATE TABLE mbiz.kurs (
    id_tabeli integer, nr_waluty integer, kurs numeric(14,6) DEFAULT 1,
    PRIMARY KEY (id_tabeli, nr_waluty)
);

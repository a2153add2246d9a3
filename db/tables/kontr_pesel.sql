DROP TABLE IF EXISTS mbiz.kontr_pesel CASCADE;
CREATE TABLE mbiz.kontr_pesel (
    peselid serial PRIMARY KEY, pesel varchar(11), imie varchar(60), nazwisko varchar(100), kontr_id integer
);

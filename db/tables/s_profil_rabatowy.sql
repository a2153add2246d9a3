DROP TABLE IF EXISTS mbiz.s_profil_rabatowy CASCADE;
CREATE TABLE mbiz.s_profil_rabatowy (
    nr_profilu integer PRIMARY KEY, nazwa varchar(100), znacznik_identyfikacyjny varchar(1)
);

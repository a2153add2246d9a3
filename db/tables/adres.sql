DROP TABLE IF EXISTS mbiz.adres CASCADE;
DROP SEQUENCE IF EXISTS mbiz.seq_adres;
CREATE SEQUENCE mbiz.seq_adres;
CREATE TABLE mbiz.adres (
    adres_id integer PRIMARY KEY DEFAULT nextval('mbiz.seq_adres'),
    kontr_id integer,
    imie varchar(100), nazwisko varchar(100), nazwa varchar(250), miejscowosc varchar(100), kod varchar(20),
    ulica_nr varchar(250), panstwo varchar(100), nip varchar(30),
    domyslny varchar(1) DEFAULT 'N'
);

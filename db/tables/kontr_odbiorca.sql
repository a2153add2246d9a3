DROP TABLE IF EXISTS mbiz.kontr_odbiorca CASCADE;
CREATE TABLE mbiz.kontr_odbiorca (
    kontr_id integer PRIMARY KEY, o_nazwa varchar(250), o_miejscowosc varchar(100), o_kod varchar(20), o_ulica_nr varchar(150),
    jst varchar(1), nip varchar(30), nrksef varchar(60), inny_numer varchar(60)
);

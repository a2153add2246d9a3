DROP TABLE IF EXISTS mbiz.h_zmiany CASCADE;
CREATE TABLE mbiz.h_zmiany (
    hist_id integer, nazwa_pola varchar(100), stara text, nowa text
);

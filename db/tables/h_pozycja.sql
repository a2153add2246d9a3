DROP TABLE IF EXISTS mbiz.h_pozycja CASCADE;
CREATE TABLE mbiz.h_pozycja (
    hist_id integer, nazwa_pola varchar(100), stara text, nowa text
);

DROP TABLE IF EXISTS mbiz.s_znacznik_kolor_artykul CASCADE;
CREATE TABLE mbiz.s_znacznik_kolor_artykul (
    kolor_id integer PRIMARY KEY, nazwa varchar(60), opis varchar(250)
);

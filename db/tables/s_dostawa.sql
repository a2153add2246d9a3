DROP TABLE IF EXISTS mbiz.s_dostawa CASCADE;
CREATE TABLE mbiz.s_dostawa (
    dost_id serial PRIMARY KEY, nazwa varchar(100), godzina varchar(10), dzien integer, opis varchar(250), rodzaj varchar(1), symbol varchar(20)
);

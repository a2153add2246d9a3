DROP TABLE IF EXISTS mbiz.s_priorytet_wz CASCADE;
CREATE TABLE mbiz.s_priorytet_wz (
    priorytet_id serial PRIMARY KEY, nazwa varchar(100), opis varchar(250), kolejnosc integer
);

DROP TABLE IF EXISTS mbiz.historia_zgloszenia_dostawy_online CASCADE;
CREATE TABLE mbiz.historia_zgloszenia_dostawy_online (
    id serial PRIMARY KEY, pozycja_id integer, dok_numer varchar(100), prefiks varchar(10), indeks varchar(50), potwierdzona_ilosc numeric(14,4),
    komentarz text, akcja varchar(20), potwierdzone varchar(1), uzyt_id integer
);

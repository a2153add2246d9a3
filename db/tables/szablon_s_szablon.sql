DROP TABLE IF EXISTS mbiz.szablon_s_szablon CASCADE;
CREATE TABLE mbiz.szablon_s_szablon (
    szablon_id integer, dane_id integer, wersja_id integer
);

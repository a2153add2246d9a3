DROP TABLE IF EXISTS mbiz.szablon_wersja CASCADE;
CREATE TABLE mbiz.szablon_wersja (
    wersja_id integer PRIMARY KEY, wersja varchar(30), aktualna varchar(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.s_grupa_rabatowa CASCADE;
CREATE TABLE mbiz.s_grupa_rabatowa (
    nr_grupy_rabatowej integer PRIMARY KEY,
    nazwa varchar(100),
    min_marza numeric(9,2), domyslny_rabat numeric(9,2) DEFAULT 0, edycja varchar(1) DEFAULT 'T'
);

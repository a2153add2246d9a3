DROP TABLE IF EXISTS mbiz.artykul_kodkreskowy CASCADE;
CREATE TABLE mbiz.artykul_kodkreskowy (
    art_id integer,
    kod_kreskowy varchar(50),
    typ varchar(10)
);

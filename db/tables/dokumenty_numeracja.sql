DROP TABLE IF EXISTS mbiz.dokumenty_numeracja CASCADE;
CREATE TABLE mbiz.dokumenty_numeracja (
    rodzaj char(1),
    format varchar(100),
    data date,
    zerowanie char(1),
    numer integer,
    num_id integer
);

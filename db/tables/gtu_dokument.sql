DROP TABLE IF EXISTS mbiz.gtu_dokument CASCADE;
CREATE TABLE mbiz.gtu_dokument (
    dok_id integer, rodzaj varchar(1), kod varchar(20)
);

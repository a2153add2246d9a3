DROP TABLE IF EXISTS mbiz.gtu_inne_dokument_zak CASCADE;
CREATE TABLE mbiz.gtu_inne_dokument_zak (
    dokmag_id integer PRIMARY KEY, i_42 varchar(1), i_63 varchar(1)
);

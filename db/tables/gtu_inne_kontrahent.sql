DROP TABLE IF EXISTS mbiz.gtu_inne_kontrahent CASCADE;
CREATE TABLE mbiz.gtu_inne_kontrahent (
    kontr_id integer PRIMARY KEY, ee varchar(1), tp varchar(1)
);

DROP TABLE IF EXISTS mbiz.dok CASCADE;
CREATE TABLE mbiz.dok (
    doc_id integer PRIMARY KEY,
    doc_grupa integer,
    kh_id integer,
    doc_datawyst timestamp
);

DROP TABLE IF EXISTS mbiz.doc_pozycje CASCADE;
CREATE TABLE mbiz.doc_pozycje (
    dp_id serial PRIMARY KEY,
    doc_id integer,
    tw_id integer
);

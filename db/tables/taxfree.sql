DROP TABLE IF EXISTS mbiz.taxfree CASCADE;
CREATE TABLE mbiz.taxfree (
    tf_id serial PRIMARY KEY, numer varchar(40)
);

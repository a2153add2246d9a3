DROP TABLE IF EXISTS mbiz.prog_bonusowy CASCADE;
CREATE TABLE mbiz.prog_bonusowy (
    prog_id serial PRIMARY KEY, kontr_id integer
);

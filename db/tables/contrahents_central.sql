DROP TABLE IF EXISTS mbiz.contrahents_central CASCADE;
CREATE TABLE mbiz.contrahents_central (
    central_id integer, sub_contrahent_id integer
);

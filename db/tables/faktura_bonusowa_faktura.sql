DROP TABLE IF EXISTS mbiz.faktura_bonusowa_faktura CASCADE;
CREATE TABLE mbiz.faktura_bonusowa_faktura (
    faktura_bonusowa_id integer, doksp_id integer
);

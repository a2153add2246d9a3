DROP TABLE IF EXISTS mbiz.ksztaltowanie_ceny_ustawienia CASCADE;
CREATE TABLE mbiz.ksztaltowanie_ceny_ustawienia (
    parametr_name varchar(50) PRIMARY KEY,
    parametr_value varchar(50)
);

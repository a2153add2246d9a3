DROP TABLE IF EXISTS mbiz.zbiorcze_skanowanie_dostaw CASCADE;
CREATE TABLE mbiz.zbiorcze_skanowanie_dostaw (
    dostid integer PRIMARY KEY,
    czyzeskanowana char(1) DEFAULT 'N'
);

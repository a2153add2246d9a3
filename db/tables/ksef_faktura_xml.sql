DROP TABLE IF EXISTS mbiz.ksef_faktura_xml CASCADE;
CREATE TABLE mbiz.ksef_faktura_xml (
    numer varchar(100), xml text, data_utworzenia timestamp DEFAULT current_timestamp
);

DROP TABLE IF EXISTS mbiz.s_faktor CASCADE;
CREATE TABLE mbiz.s_faktor (
    nr_faktora integer PRIMARY KEY, nazwa varchar(120), uwagi text, aktywny varchar(1) DEFAULT 'T', zewnetrzny varchar(1) DEFAULT 'N'
);

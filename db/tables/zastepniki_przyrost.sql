DROP TABLE IF EXISTS mbiz.zastepniki_przyrost CASCADE;
CREATE TABLE mbiz.zastepniki_przyrost (
    art_id integer, id_zastepnika integer, datazmiany timestamp
);

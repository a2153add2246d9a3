DROP TABLE IF EXISTS mbiz.kasa_raport CASCADE;
CREATE TABLE mbiz.kasa_raport (
    rap_id serial PRIMARY KEY, kasa_id integer, numer varchar(40), data_otwarcia timestamp, data_zamkniecia timestamp,
    wart_otwarcia numeric(14,2) DEFAULT 0, wart_zamkniecia numeric(14,2), stan varchar(1) DEFAULT 'O', uzyt_id integer
);

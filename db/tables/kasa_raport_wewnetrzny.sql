DROP TABLE IF EXISTS mbiz.kasa_raport_wewnetrzny CASCADE;
CREATE TABLE mbiz.kasa_raport_wewnetrzny (
    rapwew_id serial PRIMARY KEY, rap_id integer, kasawew_id integer, uzyt_id integer, numer varchar(40), data_otwarcia timestamp DEFAULT current_timestamp,
    data_zamkniecia timestamp, wartosc_otwarcia numeric(14,2) DEFAULT 0, wartosc_zamkniecia numeric(14,2) DEFAULT 0, status varchar(1) DEFAULT 'O'
);

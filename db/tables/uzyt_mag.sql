DROP TABLE IF EXISTS mbiz.uzyt_mag CASCADE;
CREATE TABLE mbiz.uzyt_mag (
    kod varchar(20) PRIMARY KEY,
    nazwisko_imie varchar(100)
);

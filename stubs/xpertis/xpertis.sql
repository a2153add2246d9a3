-- Stand-in for the Xpertis (accounting system) database that SVEkspertis reads over ODBC:
-- the VAT register tables and columns that its queries name, in a PostgreSQL database of its own
-- (default name xpertis), reached through unixODBC and the PostgreSQL ODBC driver
-- (connection string "Xpertis", e.g. Driver={PostgreSQL Unicode};Server=127.0.0.1;Database=xpertis).
DROP TABLE IF EXISTS rej, dok, dvat, pvat, slo, rvat, okro_f CASCADE;
CREATE TABLE rej (reference integer PRIMARY KEY, kod varchar(10));                -- VAT registers ('SP1' sales ...)
CREATE TABLE okro_f (reference integer PRIMARY KEY, pocz date);                    -- VAT periods (start date)
CREATE TABLE dok (reference integer PRIMARY KEY, nk varchar(60), rej integer, nr varchar(30), dtw date, okrvat integer); -- booked documents
CREATE TABLE rvat (reference integer PRIMARY KEY);                                 -- VAT register books
CREATE TABLE dvat (reference integer PRIMARY KEY, dok integer, rvat integer, kh varchar(100), nip varchar(30), dat1 date, nr varchar(30)); -- VAT documents
CREATE TABLE slo (reference integer PRIMARY KEY, kod varchar(10));                 -- VAT rate dictionary
CREATE TABLE pvat (reference serial PRIMARY KEY, dvat integer, stvat integer, sum1 numeric(14,2), sum2 numeric(14,2), vat numeric(14,2), kurs numeric(14,4), warw numeric(14,2)); -- VAT lines
-- to_date with one argument (ISO date text), as the Xpertis SQL calls it.
CREATE OR REPLACE FUNCTION to_date(text) RETURNS date LANGUAGE sql IMMUTABLE AS $$ SELECT $1::date $$;

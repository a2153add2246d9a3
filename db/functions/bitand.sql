-- Oracle BITAND: bitwise AND of two integers.
CREATE OR REPLACE FUNCTION mbiz.bitand(integer, integer) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT $1 & $2';

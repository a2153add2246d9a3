-- Discount-tree keys read from jsonb (data->>'SubGroup') are compared with int parameters
-- (data->>'DiscoutGroup' = :dg): text = integer compares the number's text.
CREATE OR REPLACE FUNCTION mbiz.text_eq_int(a text, b integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS $$ SELECT a = b::text $$;
DROP OPERATOR IF EXISTS mbiz.= (text, integer);
CREATE OPERATOR mbiz.= (LEFTARG = text, RIGHTARG = integer, FUNCTION = mbiz.text_eq_int);
-- Price intervals keep their JSON as written (json, key order kept): text parameters are assigned to it.
DO $$ BEGIN
    CREATE CAST (text AS json) WITH INOUT AS ASSIGNMENT;
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;

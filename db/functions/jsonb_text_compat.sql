-- Discount-group keys are jsonb columns that the code compares with and writes from text
-- parameters (serialized DiscoutGroupPosition): jsonb = text, and text assigned to jsonb.
CREATE OR REPLACE FUNCTION mbiz.jsonb_eq_text(a jsonb, b text) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS $$ SELECT a = b::jsonb $$;
DROP OPERATOR IF EXISTS mbiz.= (jsonb, text);
CREATE OPERATOR mbiz.= (LEFTARG = jsonb, RIGHTARG = text, FUNCTION = mbiz.jsonb_eq_text);
DO $$ BEGIN
    CREATE CAST (text AS jsonb) WITH INOUT AS ASSIGNMENT;
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;

-- Oracle NVL: the first value, or the second when the first is NULL.
CREATE OR REPLACE FUNCTION mbiz.nvl(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

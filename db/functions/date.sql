-- date(timestamp, level): the timestamp truncated to the start of its period. The level is a
-- date_trunc field ('year', 'month', 'day', ...); the one-letter levels R/K/M/T/D (year, quarter,
-- month, week, day) are read as well.
CREATE OR REPLACE FUNCTION mbiz.date(timestamp, text) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS $$
    SELECT date_trunc(CASE upper($2) WHEN 'R' THEN 'year' WHEN 'Y' THEN 'year' WHEN 'K' THEN 'quarter' WHEN 'Q' THEN 'quarter'
                        WHEN 'M' THEN 'month' WHEN 'T' THEN 'week' WHEN 'W' THEN 'week' WHEN 'D' THEN 'day' ELSE lower($2) END, $1)
$$;

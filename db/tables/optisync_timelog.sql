DROP TABLE IF EXISTS mbiz.optisync_timelog CASCADE;
CREATE TABLE mbiz.optisync_timelog (
    id serial PRIMARY KEY, method_id integer, data text, creation_date timestamp
);

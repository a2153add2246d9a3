DROP TABLE IF EXISTS mbiz.uzyt_filia CASCADE;
CREATE TABLE mbiz.uzyt_filia (
    uzyt_id integer, filia_id integer, uprawnienie varchar(1)
);

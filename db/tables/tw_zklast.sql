DROP TABLE IF EXISTS mbiz.tw_zklast CASCADE;
CREATE TABLE mbiz.tw_zklast (
    tw_id integer PRIMARY KEY,
    za_pm integer
);

DROP TABLE IF EXISTS mbiz.kasa_wewnetrzna CASCADE;
CREATE TABLE mbiz.kasa_wewnetrzna (
    kasa_id serial PRIMARY KEY, nazwa varchar(100), pc_id varchar(100), filia_id integer, kasa_gl_id integer, aktywna varchar(1) DEFAULT 'T'
);

DROP TABLE IF EXISTS mbiz.dost_online_numery CASCADE;
CREATE TABLE mbiz.dost_online_numery (
    dostnumery_id serial PRIMARY KEY, dos_id integer, fiks varchar(20), cyvedor varchar(20), pin varchar(20), nazwa varchar(100), glowne varchar(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.atrybut CASCADE;
CREATE TABLE mbiz.atrybut (
    atryb_id serial PRIMARY KEY,
    nazwa varchar(100) NOT NULL
);

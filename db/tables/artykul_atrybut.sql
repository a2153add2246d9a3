DROP TABLE IF EXISTS mbiz.artykul_atrybut CASCADE;
CREATE TABLE mbiz.artykul_atrybut (
    attribute_id integer PRIMARY KEY, attribute_name varchar(120), category_id integer
);

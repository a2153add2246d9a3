DROP TABLE IF EXISTS mbiz.artykul_category CASCADE;
CREATE TABLE mbiz.artykul_category (
    category_id integer PRIMARY KEY, category_name varchar(120)
);

DROP TABLE IF EXISTS mbiz.ksztaltowanie_ceny_historia CASCADE;
CREATE TABLE mbiz.ksztaltowanie_ceny_historia (
    id serial PRIMARY KEY,
    date_time timestamp,
    index varchar(35),
    prefix varchar(5),
    name varchar(250),
    old_value numeric(14,4),
    new_value numeric(14,4),
    user_id integer,
    change_id varchar(40),
    article_id integer
);

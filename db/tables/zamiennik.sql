DROP TABLE IF EXISTS mbiz.zamiennik CASCADE;
CREATE TABLE mbiz.zamiennik (
    art_id integer, zam_id integer, nr_oryginalu varchar(60), typ integer
);

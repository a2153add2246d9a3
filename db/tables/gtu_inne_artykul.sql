DROP TABLE IF EXISTS mbiz.gtu_inne_artykul CASCADE;
CREATE TABLE mbiz.gtu_inne_artykul (
    art_id integer PRIMARY KEY, ee varchar(1), b_spv varchar(1)
);

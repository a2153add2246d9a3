DROP TABLE IF EXISTS mbiz.df_artykul_mapowanie CASCADE;
CREATE TABLE mbiz.df_artykul_mapowanie (
    kontr_id integer, art_id integer, symbol varchar(100), nr_cyvedor varchar(50),
    UNIQUE (kontr_id, symbol)
);

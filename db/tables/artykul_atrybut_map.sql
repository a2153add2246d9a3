DROP TABLE IF EXISTS mbiz.artykul_atrybut_map CASCADE;
CREATE TABLE mbiz.artykul_atrybut_map (
    art_id integer, attribute_id integer
);

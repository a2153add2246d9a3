DROP TABLE IF EXISTS mbiz.optisync_mapping CASCADE;
CREATE TABLE mbiz.optisync_mapping (
    pbr_id integer, mp_interface integer, optisync_id integer, creation_date timestamp, modification_date timestamp, mapping_data text
);

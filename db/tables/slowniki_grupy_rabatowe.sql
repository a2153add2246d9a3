DROP TABLE IF EXISTS mbiz.slowniki_grupy_rabatowe CASCADE;
CREATE TABLE mbiz.slowniki_grupy_rabatowe (
    slgr_id jsonb,
    stored jsonb,
    min_marza numeric(9,2), edit boolean DEFAULT true,
    modified_date timestamp DEFAULT now()
);

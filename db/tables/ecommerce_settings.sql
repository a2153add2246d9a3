DROP TABLE IF EXISTS mbiz.ecommerce_settings CASCADE;
CREATE TABLE mbiz.ecommerce_settings (
    setting_key varchar(100) PRIMARY KEY, setting_value text
);
DROP SEQUENCE IF EXISTS mbiz.ecommerce_contractor_fiks;
CREATE SEQUENCE mbiz.ecommerce_contractor_fiks;

DROP TABLE IF EXISTS mbiz.ustawienia CASCADE;
CREATE TABLE mbiz.ustawienia (
    alternative_suppliers_catalog_warehouse varchar(50),
    min_logistyczne_data timestamp,
    listy_przewozowe_data_od timestamp, online_suppliers_auto_order varchar(250), kontrola_reg varchar(1) DEFAULT 'T', kontr_id_tech varchar(20),
    optisync_settings text, optisync_adress varchar(250), optisync_user varchar(100), optisync_password varchar(100), optisync_methods_consts_data text,
    wydruk_fa_bez_podzialu_dost varchar(1) DEFAULT 'N', marza_minimalna numeric(8,2),
    profipowerraport varchar(30),
    zaokr_detal varchar(1) DEFAULT '2'
);

DROP TABLE IF EXISTS mbiz.kontrahent_hist CASCADE;
CREATE TABLE mbiz.kontrahent_hist (
    kontr_id integer, data_do timestamp, f_nazwa varchar(250), f_miejscowosc varchar(100), f_kod varchar(20), f_ulica_nr varchar(150), f_panstwo varchar(60), nip varchar(30), fiks varchar(20)
);

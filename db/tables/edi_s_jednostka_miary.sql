DROP TABLE IF EXISTS mbiz.edi_s_jednostka_miary CASCADE;
CREATE TABLE mbiz.edi_s_jednostka_miary (
    kontrid integer, jednostkaid integer, nazwa varchar(30), PRIMARY KEY (kontrid, jednostkaid)
);

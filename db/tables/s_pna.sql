DROP TABLE IF EXISTS mbiz.s_pna CASCADE;
CREATE TABLE mbiz.s_pna (
    pna varchar(10), miejscowosc varchar(100), gmina varchar(100), powiat varchar(100), wojewodztwo varchar(60), import varchar(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.s_sposob_platnosci CASCADE;
CREATE TABLE mbiz.s_sposob_platnosci (
    nr_sposobu_platnosci serial PRIMARY KEY, nazwa varchar(60), rozliczenia varchar(1), gotowka varchar(1) DEFAULT 'N', polcard varchar(1) DEFAULT 'N',
    kasa varchar(1) DEFAULT 'N', nazwa_fk varchar(60), zadluzajacy varchar(1) DEFAULT 'N', odblok_gotowka varchar(1) DEFAULT 'N',
    odroczenie integer DEFAULT 0, wydruk_ekofa varchar(1) DEFAULT 'N', faktura varchar(1) DEFAULT 'T', paragon varchar(1) DEFAULT 'T', korekta_fa varchar(1) DEFAULT 'N', korekta_pg varchar(1) DEFAULT 'N', natychmiastowy varchar(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.dostawca_online CASCADE;
CREATE TABLE mbiz.dostawca_online (
    kontr_id integer, dos_id serial PRIMARY KEY, filia_id integer, interfejs_id integer,
    adres_ws1 varchar(250), adres_ws2 varchar(250), aktywny varchar(1) DEFAULT 'T', pobierz_dokumenty varchar(1) DEFAULT 'N',
    edi_mp_ref varchar(50), edi_std varchar(50), k_fiks varchar(20), k_cyvedor varchar(20), k_pin varchar(20), sprawdzaj_stan_cene varchar(1) DEFAULT 'N',
    dostawa_online_adresy jsonb, getfile_url varchar(250), getfile_name varchar(250), getfile_login varchar(100), getfile_password varchar(100),
    skladaj_zamowienia_automatycznie varchar(1) DEFAULT 'N', zamowienia_automatyczne_priorytet integer DEFAULT 0
);

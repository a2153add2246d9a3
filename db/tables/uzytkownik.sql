DROP TABLE IF EXISTS mbiz.uzytkownik CASCADE;
CREATE TABLE mbiz.uzytkownik (
    uzyt_id serial PRIMARY KEY, login varchar(60), haslo varchar(60), winlogin varchar(100), nazwisko_imie varchar(120), skrot varchar(20), email varchar(120),
    powiadomienia_email varchar(1) DEFAULT 'N', kod_kreskowy varchar(20), filia_id integer, nr_profilu_uzyt integer, admin varchar(1) DEFAULT 'N',
    obsluga_kontrahenta varchar(1) DEFAULT 'N', blokada_dostepu varchar(1) DEFAULT 'N', pracownik_magazynu varchar(1) DEFAULT 'N', form_storage text,
    data_waznosci_hasla timestamp, data_zalozenia timestamp DEFAULT current_timestamp
);

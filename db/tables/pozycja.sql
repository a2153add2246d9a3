DROP TABLE IF EXISTS mbiz.pozycja CASCADE;
CREATE TABLE mbiz.pozycja (
    poz_id serial PRIMARY KEY,
    doksp_id integer, dokmag_id integer, art_id integer, kontr_id integer, uzyt_id integer, nr_magazynu_poz integer,
    ilosc numeric(14,3) DEFAULT 0, ilosc_przed numeric(14,3) DEFAULT 0, ilosc_na_stanie numeric(14,3) DEFAULT 0, ilosc_na_stanie_blokada numeric(14,3) DEFAULT 0,
    ilosc_w_dostawie numeric(14,3) DEFAULT 0, cena numeric(14,4) DEFAULT 0, cena_przed numeric(14,4) DEFAULT 0, srednia_cena_zakupu numeric(14,4),
    nr_stawki_vat integer, wartosc_vat numeric(14,2) DEFAULT 0, wartosc_brutto numeric(14,2) DEFAULT 0, rabat_procentowy numeric(8,2) DEFAULT 0,
    status varchar(1), zrodlo varchar(1), docelowo varchar(1), koryg_id integer, id_powiazanej integer, id_zastepowanego integer, pz_id integer, reg_id integer,
    data_modyfikacji timestamp DEFAULT current_timestamp, data_zmiany_stanu timestamp, marza_wz numeric(14,2), narzut_wz numeric(14,2),
    zmieniona_nazwa varchar(250), sztywna_cena varchar(1) DEFAULT 'N', znacznik integer DEFAULT 0, wazna varchar(1), niezwracalny varchar(1) DEFAULT 'N',
    przelicznik numeric(14,4) DEFAULT 1, nr_przekierowanego integer, status_potwierdzony varchar(1), potwierdzil_id integer, data_potwierdzenia timestamp,
    ip_potwierdzajacego varchar(50), zmienil_potw integer,
    ilosc_zeskanowana numeric(14,3) DEFAULT 0,
    poz_id_pz integer,
    poz_id_oczek integer,
    wyprzedaz_poz varchar(1),
    poz_id_org integer, cena_bez_wyp numeric(14,4), zmien_nazwa_modyf varchar(1),
    oznaczenie_vat varchar(10),
    motoprofitsegment varchar(20),
    motoprofitmnoznik numeric(14,4),
    przemnozonybonuswarsztat numeric(14,4)
);

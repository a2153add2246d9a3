DROP TABLE IF EXISTS mbiz.reklamacje_rynek CASCADE;
CREATE TABLE mbiz.reklamacje_rynek (
    rekl_id serial PRIMARY KEY, numer_reklamacji varchar(40), poz_id integer, numer_fabryczny varchar(100), marka varchar(100), model varchar(100),
    rok_produkcji varchar(10), numer_nadwozia varchar(50), numer_silnika varchar(50), montaz_warsztat varchar(250), montaz_adres varchar(250), montaz_data timestamp,
    montaz_stan_licznika integer, demontaz_warsztat varchar(250), demontaz_adres varchar(250), demontaz_data timestamp, demontaz_stan_licznika integer,
    opis_wady text, wykrycie_wady text, uwagi text, wymiana_korekta varchar(50), czy_zwrot_kosztow numeric(14,2), ilosc numeric(14,3), czy_montowane varchar(1),
    kontr_id integer, status varchar(1), uwagi_operator text, art_id integer, numer_dokumentu_sp varchar(40), data_sprzedazy timestamp, termin_rozpatrzenia timestamp,
    filia_id integer, dostawca_id integer, edycja_id integer, uzyt_id_utworzyl integer, uzyt_id_skasowal integer, data_skasowania timestamp
);

DROP TABLE IF EXISTS mbiz.obroty_archiwalne_rok CASCADE;
CREATE TABLE mbiz.obroty_archiwalne_rok (
    rok integer,
    dni integer, obrot_netto numeric(16,2), obrot_brutto numeric(16,2), marza_netto numeric(16,2), marza_procent numeric(8,2),
    zakup_netto numeric(16,2), mag_netto_koniec_roku numeric(16,2), wsz_mag_netto_koniec_roku numeric(16,2)
);

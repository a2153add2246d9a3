-- Daily turnover by account manager: the contractors' turnover (obroty_kontrahent) summed per the
-- user who looks after them (kontrahent.nr_obslugi).
CREATE OR REPLACE VIEW web.obroty_opiekun AS
SELECT u.nazwisko_imie AS nazwa, ok.data, sum(ok.netto) AS netto, sum(ok.brutto) AS brutto, sum(ok.marza) AS marza, sum(ok.ilosc) AS ilosc
FROM mbiz.obroty_kontrahent ok
JOIN mbiz.kontrahent k ON k.kontr_id = ok.kontr_id
JOIN mbiz.uzytkownik u ON u.uzyt_id = k.nr_obslugi
GROUP BY u.nazwisko_imie, ok.data;

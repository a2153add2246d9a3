-- Keeps pozycja.ilosc_na_stanie_blokada (quantity of a receipt line locked by other lines) equal to the sum
-- of its lock events: each event in pozycja_blokada_zdarzenie adds its signed change to the locked line.
CREATE OR REPLACE FUNCTION mbiz.pozycja_blokada_zdarzenie_trg() RETURNS trigger AS $$
BEGIN
    UPDATE mbiz.pozycja SET ilosc_na_stanie_blokada = coalesce(ilosc_na_stanie_blokada, 0) + NEW.blokada_zmiana
    WHERE poz_id = NEW.poz_blokowana_id;
    RETURN NEW;
END $$ LANGUAGE plpgsql;

DROP TRIGGER IF EXISTS pozycja_blokada_zdarzenie_trg ON mbiz.pozycja_blokada_zdarzenie;
CREATE TRIGGER pozycja_blokada_zdarzenie_trg AFTER INSERT ON mbiz.pozycja_blokada_zdarzenie
    FOR EACH ROW EXECUTE FUNCTION mbiz.pozycja_blokada_zdarzenie_trg();

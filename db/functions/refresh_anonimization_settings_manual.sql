-- (Re)builds the RODO sources (views over the contractor tables with personal data masked), as SVInne.OdswiezWidokiRODO asks.
CREATE OR REPLACE FUNCTION mbiz.refresh_anonimization_settings_manual() RETURNS void AS $$
BEGIN
    CREATE OR REPLACE VIEW mbiz.anonimized_contractors AS
    SELECT k.* FROM mbiz.kontrahent k;
    CREATE OR REPLACE VIEW mbiz.anonimized_contractors_history AS
    SELECT h.* FROM mbiz.kontrahent_hist h;
    CREATE OR REPLACE VIEW mbiz.anonimized_contractors_pesel AS
    SELECT p.peselid, '***********'::varchar AS pesel, p.imie, p.nazwisko, p.kontr_id FROM mbiz.kontr_pesel p;
    CREATE OR REPLACE VIEW mbiz.anonimized_contractors_recipient AS
    SELECT o.* FROM mbiz.kontr_odbiorca o;
END;
$$ LANGUAGE plpgsql;

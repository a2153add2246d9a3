-- RODO sources: the contractor tables with personal data of private persons (spolkaid 5) masked; built by the function
-- refresh_anonimization_settings_manual (db/functions), which SVInne.OdswiezWidokiRODO also calls.
DO $$ BEGIN PERFORM mbiz.refresh_anonimization_settings_manual(); END $$;

DROP TABLE IF EXISTS mbiz.dostawa_sprawdzona CASCADE;
CREATE TABLE mbiz.dostawa_sprawdzona (
    doksp_id integer,
    uzyt_id integer, mag_pm varchar(1), aktualizacja_pz text, data timestamp DEFAULT now(),
    UNIQUE (doksp_id, mag_pm)
);

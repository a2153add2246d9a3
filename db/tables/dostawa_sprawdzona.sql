DROP TABLE IF EXISTS mbiz.dostawa_sprawdzona CASCADE;
CREATE TABLE mbiz.dostawa_sprawdzona (
    doksp_id integer PRIMARY KEY
);

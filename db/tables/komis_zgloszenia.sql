DROP TABLE IF EXISTS mbiz.komis_zgloszenia CASCADE;
CREATE TABLE mbiz.komis_zgloszenia (
    id serial PRIMARY KEY,
    pozzr_id integer, status_obslugi char(1) DEFAULT 'N', data_obslugi timestamp, data timestamp DEFAULT now()
);

DROP TABLE IF EXISTS mbiz.mag_lokalizacja CASCADE;
CREATE TABLE mbiz.mag_lokalizacja (
    lokalizacja_id integer NOT NULL,
    mag_id integer NOT NULL,
    art_id integer,
    stan_calkowity numeric(14,4) DEFAULT 0,
    domyslna char(1) DEFAULT 'N',
    UNIQUE (lokalizacja_id, mag_id)
);

DROP TABLE IF EXISTS mbiz.s_lokalizacja CASCADE;
CREATE TABLE mbiz.s_lokalizacja (
    lokalizacja_id serial PRIMARY KEY,
    nr_magazynu integer,
    nazwa varchar(100),
    opis varchar(200) DEFAULT '',
    kolejnosc integer DEFAULT 1,
    komis char(1) DEFAULT 'N',
    komis_temp char(1) DEFAULT 'N',
    lada char(1) DEFAULT 'N',
    zwroty char(1) DEFAULT 'N',
    zwrot_tymcz char(1) DEFAULT 'N',
    kod_kreskowy varchar(20)
);

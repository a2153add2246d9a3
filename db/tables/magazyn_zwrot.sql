DROP TABLE IF EXISTS mbiz.magazyn_zwrot CASCADE;
CREATE TABLE mbiz.magazyn_zwrot (
    zwrot_id serial PRIMARY KEY,
    kontr_id integer,
    uzyt_id integer,
    filia_id integer,
    kod varchar(20),
    numer varchar(50),
    status integer DEFAULT 0,
    data_wystawienia timestamp DEFAULT now(),
    wydruk char(1) DEFAULT 'N',
    wydruk_data date,
    wydruk_uzyt integer,
    skan char(1) DEFAULT 'N',
    skan_data date,
    skan_uzyt integer
);

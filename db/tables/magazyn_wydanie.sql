DROP TABLE IF EXISTS mbiz.magazyn_wydanie CASCADE;
CREATE TABLE mbiz.magazyn_wydanie (
    dokmag_id integer, status integer, data timestamp DEFAULT current_timestamp,
    wydanie_id serial PRIMARY KEY,
    priorytet integer DEFAULT 1,
    kod_mag varchar(20),
    kod_sp varchar(20),
    wydruk char(1) DEFAULT 'N',
    wydruk_data timestamp,
    wydruk_uzyt integer,
    skan_mag char(1) DEFAULT 'N',
    skan_mag_data date,
    skan_mag_uzyt integer,
    skan_sp char(1) DEFAULT 'N',
    skan_sp_data date,
    skan_sp_uzyt integer,
    doklp_id integer
);

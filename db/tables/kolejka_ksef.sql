DROP TABLE IF EXISTS mbiz.kolejka_ksef CASCADE;
CREATE TABLE mbiz.kolejka_ksef (
    kk_id serial PRIMARY KEY, doksp_id integer, status varchar(1), komunikat text, fa_url varchar(500), data_utworzenia timestamp DEFAULT current_timestamp
);

DROP TABLE IF EXISTS mbiz.magazyn_lp_pozycja CASCADE;
CREATE TABLE mbiz.magazyn_lp_pozycja (
    pozlp_id serial PRIMARY KEY, doklp_id integer, wydanie_id integer, doksp_id integer, do_zaplaty numeric(14,2), do_zaplaty_przed numeric(14,2),
    koryg_id integer, status varchar(1)
);

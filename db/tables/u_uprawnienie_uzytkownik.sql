DROP TABLE IF EXISTS mbiz.u_uprawnienie_uzytkownik CASCADE;
CREATE TABLE mbiz.u_uprawnienie_uzytkownik (
    uzyt_id integer, nr_uprawnienia integer, filia_id integer
);

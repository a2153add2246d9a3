DROP TABLE IF EXISTS mbiz.u_s_uprawnienie CASCADE;
CREATE TABLE mbiz.u_s_uprawnienie (
    nr_uprawnienia integer PRIMARY KEY, opis varchar(250), identyfikator varchar(150), kod varchar(100)
);

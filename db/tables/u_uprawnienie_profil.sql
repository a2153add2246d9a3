DROP TABLE IF EXISTS mbiz.u_uprawnienie_profil CASCADE;
CREATE TABLE mbiz.u_uprawnienie_profil (
    nr_profilu_uzyt integer, nr_uprawnienia integer
);

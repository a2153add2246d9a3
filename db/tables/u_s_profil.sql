DROP TABLE IF EXISTS mbiz.u_s_profil CASCADE;
CREATE TABLE mbiz.u_s_profil (
    nr_profilu_uzyt integer PRIMARY KEY, nazwa varchar(100)
);

DROP TABLE IF EXISTS mbiz.u_prefiks_uzytkownik CASCADE;
CREATE TABLE mbiz.u_prefiks_uzytkownik (
    prefiks varchar(20), uzyt_id integer
);

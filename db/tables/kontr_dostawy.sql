DROP TABLE IF EXISTS mbiz.kontr_dostawy CASCADE;
CREATE TABLE mbiz.kontr_dostawy (
    kontr_id integer, dost_id integer, tr_id integer, komentarz varchar(250)
);

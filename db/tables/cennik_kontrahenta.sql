DROP TABLE IF EXISTS mbiz.cennik_kontrahenta CASCADE;
CREATE TABLE mbiz.cennik_kontrahenta (
    kontr_id integer,
    art_id integer,
    cena numeric,
    data_od timestamp,
    data_do timestamp
);

DROP TABLE IF EXISTS mbiz.wydanie_wz_blokada CASCADE;
CREATE TABLE mbiz.wydanie_wz_blokada (
    dokmag_id integer, uzyt_id integer, obsluzono varchar(1) DEFAULT 'N', data timestamp DEFAULT current_timestamp,
    UNIQUE (dokmag_id)
);

DROP TABLE IF EXISTS mbiz.dokument_mpp CASCADE;
CREATE TABLE mbiz.dokument_mpp (
    dok_id integer, split_payment varchar(1), mpp varchar(1)
);

DROP TABLE IF EXISTS mbiz.alternative_suppliers_stock_and_prices CASCADE;
CREATE TABLE mbiz.alternative_suppliers_stock_and_prices (
    id serial PRIMARY KEY,
    art_id integer,
    stock numeric(14,4)
);

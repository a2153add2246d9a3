DROP TABLE IF EXISTS mbiz.address CASCADE;
CREATE TABLE mbiz.address (
    address_id serial PRIMARY KEY, address_type varchar(1), kontr_id integer, address_name varchar(250), streetname varchar(150), buildingnumber varchar(20),
    flatnumber varchar(20), city varchar(100), postcode varchar(20), countrycode varchar(10), phonenumber varchar(60)
);

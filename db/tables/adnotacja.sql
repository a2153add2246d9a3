DROP TABLE IF EXISTS mbiz.adnotacja CASCADE;
CREATE TABLE mbiz.adnotacja (
    adn_id integer, doksp_id integer, dokmag_id integer
);

DROP TABLE IF EXISTS mbiz.przedzial_cenowy CASCADE;
CREATE TABLE mbiz.przedzial_cenowy (
    przedzial_cenowy_id serial PRIMARY KEY,
    data json,
    last_modified timestamp DEFAULT now()
);

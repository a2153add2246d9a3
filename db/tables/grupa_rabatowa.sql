DROP TABLE IF EXISTS mbiz.grupa_rabatowa CASCADE;
CREATE TABLE mbiz.grupa_rabatowa (
    gr_id serial PRIMARY KEY,
    nazwa_grupy varchar(100),
    domyslny_rabat numeric(9,2),
    rodzic_id integer,
    czy_nowa boolean DEFAULT true,
    min_marza numeric(9,2), edit boolean DEFAULT true, przedzial_cenowy_id integer
);

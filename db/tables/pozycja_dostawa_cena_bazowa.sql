DROP TABLE IF EXISTS mbiz.pozycja_dostawa_cena_bazowa CASCADE;
CREATE TABLE mbiz.pozycja_dostawa_cena_bazowa (
    art_id integer NOT NULL,
    doksp_id integer NOT NULL,
    cena_bazowa numeric(14,4) DEFAULT 0,
    CONSTRAINT dostawa_cena_bazowa_pk PRIMARY KEY (art_id, doksp_id)
);

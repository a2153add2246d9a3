DROP TABLE IF EXISTS mbiz.artykul_kodkreskowy CASCADE;
CREATE TABLE mbiz.artykul_kodkreskowy (
    art_id integer NOT NULL,
    kod_kreskowy varchar(50),
    typ varchar(10),
    glowny char(1) DEFAULT 'N'
);

DROP TABLE IF EXISTS mbiz.edikontrahent CASCADE;
CREATE TABLE mbiz.edikontrahent (
    kontr_id integer PRIMARY KEY, skrot varchar(30), nazwa varchar(250), ediid varchar(60), ediidtype varchar(20), miejscowosc varchar(100), kod varchar(20),
    ulicanr varchar(150), panstwo varchar(60), nip varchar(30), aktywny varchar(1), ediidnasze varchar(60), ediidtypenasze varchar(20), dodatkowedane text,
    wymianatyp varchar(20), login varchar(100), haslo varchar(100), apiid varchar(100), kodumowy varchar(60), host varchar(200)
);

DROP TABLE IF EXISTS mbiz.reklamacje_rozbite_pozycje_regeneracyjne CASCADE;
CREATE TABLE mbiz.reklamacje_rozbite_pozycje_regeneracyjne (
    id integer PRIMARY KEY, id_pierwotnego_dokumentu integer, id_pozycji_artykulu integer, id_nowego_dokumentu integer, id_pozycji_regeneracji integer,
    reg_id integer, data timestamp
);

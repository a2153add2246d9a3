DROP TABLE IF EXISTS mbiz.s_magazyn CASCADE;
CREATE TABLE mbiz.s_magazyn (
    nr_magazynu integer PRIMARY KEY,
    filia_id integer,
    nazwa varchar(100),
    glowny_dla_filii char(1) DEFAULT 'N',
    priorytet integer DEFAULT 0,
    aktywny char(1) DEFAULT 'T',
    do_zakupow char(1) DEFAULT 'T',
    do_sprzedazy char(1) DEFAULT 'T',
    do_rozchod_wew char(1) DEFAULT 'T',
    do_sprzedazy_online char(1) DEFAULT 'N',
    obsluga_terminali char(1) DEFAULT 'N'
);

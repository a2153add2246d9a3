DROP TABLE IF EXISTS mbiz.magazyn CASCADE;
CREATE TABLE mbiz.magazyn (
    mag_id serial PRIMARY KEY,
    art_id integer NOT NULL,
    nr_magazynu integer NOT NULL,
    stan_calkowity numeric(14,4) DEFAULT 0,
    stan_rezerwacji numeric(14,4) DEFAULT 0,
    stan_wz numeric(14,4) DEFAULT 0,
    stan_maksymalny numeric(14,4) DEFAULT 0,
    stan_minimalny numeric(14,4) DEFAULT 0,
    stan_zamawiany numeric(14,4) DEFAULT 0,
    stan_dostawy numeric(14,4) DEFAULT 0,
    cena_zakupu_fifo numeric(14,4) DEFAULT 0,
    cena_zakupu_ostatnia numeric(14,4) DEFAULT 0,
    cena_zakupu_srednia numeric(14,4) DEFAULT 0,
    lokalizacja varchar(100) DEFAULT '',
    stan_zamowiony numeric(14,4) DEFAULT 0,
    blokadaremanent varchar(1) DEFAULT 'N',
    data_pierwszej_pz timestamp,
    strefa varchar(20), lokalizacja_strefa varchar(20)
);

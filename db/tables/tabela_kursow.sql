DROP TABLE IF EXISTS mbiz.tabela_kursow CASCADE;
CREATE TABLE mbiz.tabela_kursow (
    id_tabeli serial PRIMARY KEY,
    rodzaj varchar(1), numer_tabeli varchar(40), data_obowiazywania timestamp, data_publikacji timestamp
);

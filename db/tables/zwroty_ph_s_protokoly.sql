DROP TABLE IF EXISTS mbiz.zwroty_ph_s_protokoly CASCADE;
CREATE TABLE mbiz.zwroty_ph_s_protokoly (
    protokol_id integer PRIMARY KEY, data_utworzenia timestamp, kod_kreskowy varchar(100), kontr_id integer, rozliczony boolean DEFAULT false
);

DROP TABLE IF EXISTS mbiz.s_trasa CASCADE;
CREATE TABLE mbiz.s_trasa (
    tr_id serial PRIMARY KEY, symbol varchar(20), nazwa varchar(100), opis varchar(250), priorytet integer, przewoznik varchar(100), koszt_transportu numeric(14,2)
);

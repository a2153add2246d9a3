DROP TABLE IF EXISTS mbiz.kontrahent_motoprofit_historia CASCADE;
CREATE TABLE mbiz.kontrahent_motoprofit_historia (
    kontr_id integer, data_od timestamp, data_do timestamp, segmentmotoprofit varchar(30), mnoznikmotoprofit numeric(12,4)
);

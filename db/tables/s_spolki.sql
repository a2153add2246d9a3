DROP TABLE IF EXISTS mbiz.s_spolki CASCADE;
CREATE TABLE mbiz.s_spolki (
    spolkaid integer PRIMARY KEY, nazwa varchar(100), peselwymagany varchar(1) DEFAULT 'N', ochrona_danych varchar(1), podmiot varchar(1)
);

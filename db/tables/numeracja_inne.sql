DROP TABLE IF EXISTS mbiz.numeracja_inne CASCADE;
CREATE TABLE mbiz.numeracja_inne (
    dok varchar(20), numer integer
);

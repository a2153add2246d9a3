DROP TABLE IF EXISTS mpstany.s_prefiks CASCADE;
CREATE TABLE mpstany.s_prefiks (
    prefiks varchar(20), wlasnosc varchar(1)
);

DROP TABLE IF EXISTS mbiz.grupa_artykul CASCADE;
CREATE TABLE mbiz.grupa_artykul (
    id serial PRIMARY KEY,
    data jsonb,
    article_id integer
);

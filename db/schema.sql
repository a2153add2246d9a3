-- Schemas that the code's SQL names; the role's search_path is mbiz, public.
DROP SCHEMA IF EXISTS mbiz CASCADE;
CREATE SCHEMA mbiz;
DROP SCHEMA IF EXISTS web CASCADE;
CREATE SCHEMA web;

DROP SCHEMA IF EXISTS mpstany CASCADE;
CREATE SCHEMA mpstany;

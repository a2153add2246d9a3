DROP TABLE IF EXISTS mbiz.prints CASCADE;
CREATE TABLE mbiz.prints (
    id serial PRIMARY KEY, user_id integer, contractor_id integer, template_id integer, created_date timestamp DEFAULT current_timestamp,
    document_id integer, document_type varchar(1), document_name varchar(200), document_text text
);

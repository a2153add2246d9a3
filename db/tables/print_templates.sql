DROP TABLE IF EXISTS mbiz.print_templates CASCADE;
CREATE TABLE mbiz.print_templates (
    id bigserial PRIMARY KEY, document_type varchar(1), entry_date timestamp, template_name varchar(200), html_template_content text, config text
);

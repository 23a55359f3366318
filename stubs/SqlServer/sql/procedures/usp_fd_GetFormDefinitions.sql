-- Stand-in for the database procedure: the fields every form defines, by form and field order
-- (FormsDataSet.FormDefinition).
SELECT * FROM FormDefinition ORDER BY fd_form_no, fd_order, fd_id;

-- Stand-in for the database procedure: the work attribute of a template with that field id.
-- @p_caf_work_type varchar
-- @p_caf_field_id varchar
SELECT * FROM Work_Attribute WHERE caf_work_type = @p_caf_work_type AND caf_field_id = @p_caf_field_id;

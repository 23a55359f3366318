-- Stand-in for the database procedure: the work attributes of that field id, in every template.
-- @p_caf_field_id varchar
SELECT * FROM Work_Attribute WHERE caf_field_id = @p_caf_field_id ORDER BY caf_work_type;

-- Stand-in for the database procedure: the case plan framework of a template.
-- @p_cf_template varchar
SELECT * FROM Framework WHERE cf_template = @p_cf_template ORDER BY cf_type, cf_sub_type, cf_details_code, cf_id;

-- Stand-in for the database procedure: saves one field's properties (ZLM_Properties): p_action 'Add' inserts them,
-- 'Modify' changes row p_lm_id (which must exist: error 50000 if not). p_lm_merge and p_lm_par_type are sent only
-- when the row has them; without them a changed row keeps its own.
-- @p_action varchar
-- @p_lm_id int
-- @p_lm_type int
-- @p_lm_name varchar
-- @p_lm_description varchar
-- @p_lm_label varchar
-- @p_lm_generate varchar
-- @p_lm_audit varchar
-- @p_lm_func_group varchar
-- @p_lm_allow_delete varchar
-- @p_lm_date_only varchar
-- @p_lm_merge varchar = NULL
-- @p_lm_par_type varchar = NULL
SELECT 'Properties record ' || @p_lm_id || ' does not exist.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ZLM_Properties WHERE lm_id = @p_lm_id);
INSERT INTO ZLM_Properties (lm_type, lm_name, lm_description, lm_label, lm_generate, lm_audit, lm_func_group,
  lm_allow_delete, lm_date_only, lm_merge, lm_par_type)
SELECT @p_lm_type, @p_lm_name, @p_lm_description, @p_lm_label, @p_lm_generate, @p_lm_audit, @p_lm_func_group,
  @p_lm_allow_delete, @p_lm_date_only, @p_lm_merge, @p_lm_par_type WHERE @p_action = 'Add';
UPDATE ZLM_Properties SET lm_type = @p_lm_type, lm_name = @p_lm_name, lm_description = @p_lm_description,
  lm_label = @p_lm_label, lm_generate = @p_lm_generate, lm_audit = @p_lm_audit, lm_func_group = @p_lm_func_group,
  lm_allow_delete = @p_lm_allow_delete, lm_date_only = @p_lm_date_only, lm_merge = ifnull(@p_lm_merge, lm_merge),
  lm_par_type = ifnull(@p_lm_par_type, lm_par_type)
WHERE @p_action = 'Modify' AND lm_id = @p_lm_id;

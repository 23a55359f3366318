-- Stand-in for the database procedure: looks up a template variable: a system variable (ZSysVar) of that
-- name gives its directive and warning prompt; else a work attribute of that field id (the part after a '.')
-- in the work type, ZZZZ or the entity template gives its field id as the directive and its help text as the
-- prompt. Errors: 'Multiple C type TM Parameters' when more than one entity template exists, 'Identifier not
-- found' when neither has the name.
-- @w_variable varchar
-- @w_local_caf_work_type varchar
-- @w_directive varchar OUTPUT
-- @w_warning_prompt varchar OUTPUT
SELECT 'Multiple C type TM Parameters' AS "@error" WHERE (SELECT count(*) FROM Parameters WHERE Par_Type = 'TM' AND Par_Flag = 'C') > 1;
SELECT CASE WHEN instr(@w_variable, '.') > 0 THEN substr(@w_variable, instr(@w_variable, '.') + 1) ELSE @w_variable END AS "@name";
SELECT NULL AS "@w_directive", NULL AS "@w_warning_prompt";
SELECT caf_field_id AS "@w_directive", ifnull(caf_help_text, '') AS "@w_warning_prompt" FROM Work_Attribute
WHERE upper(caf_field_id) = upper(@name)
  AND (caf_work_type IN (@w_local_caf_work_type, 'ZZZZ') OR caf_work_type IN (SELECT Par_Code FROM Parameters WHERE Par_Type = 'TM' AND Par_Flag = 'C'))
ORDER BY CASE caf_work_type WHEN @w_local_caf_work_type THEN 0 WHEN 'ZZZZ' THEN 1 ELSE 2 END;
SELECT zsv_directive AS "@w_directive", ifnull(zsv_warning_prompt, '') AS "@w_warning_prompt" FROM ZSysVar WHERE upper(zsv_variable) = upper(@w_variable);
SELECT 'Identifier not found' AS "@error" WHERE @w_directive IS NULL;

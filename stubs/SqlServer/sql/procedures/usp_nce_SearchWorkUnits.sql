-- Stand-in for the database procedure: the work units (parameters WU: code, description, mask in
-- par_details_1) whose code matches the mask ('*' or '%' wildcards; empty: all).
-- @p_work_unit_mask varchar
SELECT Par_Code AS work_unit, Par_Descript AS description, par_details_1 AS work_unit_mask FROM Parameters
WHERE Par_Type = 'WU' AND Par_Code LIKE replace(ifnull(nullif(@p_work_unit_mask, ''), '%'), '*', '%') ORDER BY Par_Code;

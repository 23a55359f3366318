-- Stand-in for the database procedure: the type of a template (Par_Flag of its parameter TM: 'M' matters,
-- 'Q' enquiries, 'C' entities); no row for an unknown template.
-- @p_template varchar
SELECT Par_Flag FROM Parameters WHERE Par_Type = 'TM' AND Par_Code = @p_template;

-- Stand-in for the database procedure: the template of that file type (the parameter TM whose Par_Flag is
-- p_file_type, 'C' the entity template); null when none.
-- @p_file_type varchar
SELECT (SELECT Par_Code FROM Parameters WHERE Par_Type = 'TM' AND Par_Flag = @p_file_type ORDER BY Par_Code LIMIT 1);

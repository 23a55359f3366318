-- Stand-in for the database procedure: the work attributes of a template, with those of the firm-wide
-- template ZZZZ when p_include_zzzz is 'Y' and those of the entity templates (parameters TM of type 'C' in
-- Par_Flag) when p_include_c is 'Y'.
-- @p_template varchar
-- @p_include_zzzz varchar = 'N'
-- @p_include_c varchar = 'N'
SELECT * FROM Work_Attribute
WHERE caf_work_type = @p_template OR (@p_include_zzzz = 'Y' AND caf_work_type = 'ZZZZ')
   OR (@p_include_c = 'Y' AND caf_work_type IN (SELECT Par_Code FROM Parameters WHERE Par_Type = 'TM' AND Par_Flag = 'C'))
ORDER BY CASE caf_work_type WHEN @p_template THEN 0 ELSE 1 END, caf_work_type, caf_field_id;

-- Stand-in for the database procedure: a matter's case attributes in display order; p_option 'S' gives only those
-- on the system's predefined fields (as usp_ls_lcaf_GetPredefinedCaseAttributes), 'U' only the user-defined ones,
-- anything else all; p_max_records 0 gives all.
-- @p_lcaf_matter int
-- @p_option varchar
-- @p_max_records int
SELECT * FROM ls_CaseAttributes
WHERE lcaf_matter = @p_lcaf_matter
  AND (CASE WHEN lcaf_field_id IN ('DT', 'FA', 'WI', 'FP', 'FO', 'AA', 'AP', 'AO', 'PA', 'IS') THEN 'S' ELSE 'U' END = @p_option
    OR ifnull(@p_option, '') NOT IN ('S', 'U'))
ORDER BY lcaf_disp_seq, lcaf_id
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: the cases whose description matches the pattern p_lcma_desc (the caller
-- puts a % before it; one is added after), by description; p_max_records 0 gives all (MatterCaseDataSet.MatterCases).
-- @p_lcma_desc varchar
-- @p_max_records int
SELECT * FROM ls_MatterCases WHERE lcma_desc LIKE @p_lcma_desc || '%'
ORDER BY lcma_desc, lcma_matter
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

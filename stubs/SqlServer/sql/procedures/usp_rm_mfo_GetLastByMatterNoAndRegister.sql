-- Stand-in for the database procedure: the last folio (highest number) of one file in register
-- p_register (mfo_reg_type), whoever asks (FoliosDataSet.Folios).
-- @p_file_ind varchar
-- @p_matter int
-- @p_register varchar
SELECT f.* FROM vw_Folios f
WHERE f.mfo_file_ind = @p_file_ind AND f.mfo_matter = @p_matter AND f.mfo_reg_type = @p_register
ORDER BY f.Folio_No DESC
LIMIT 1;

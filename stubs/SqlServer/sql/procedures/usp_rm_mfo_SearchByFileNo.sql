-- Stand-in for the database procedure: the folios of one file (p_file_ind, p_file_no), whoever asks
-- (FoliosDataSet.Folios).
-- @p_file_ind varchar
-- @p_file_no int
SELECT f.* FROM vw_Folios f
WHERE f.mfo_file_ind = @p_file_ind AND f.mfo_matter = @p_file_no
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;

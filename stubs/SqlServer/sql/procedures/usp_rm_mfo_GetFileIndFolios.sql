-- Stand-in for the database procedure: the folios of one file (w_file_ind, w_file_no), whoever asks
-- (FoliosDataSet.Folios).
-- @w_file_ind varchar
-- @w_file_no int
SELECT f.* FROM vw_Folios f
WHERE f.mfo_file_ind = @w_file_ind AND f.mfo_matter = @w_file_no
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;

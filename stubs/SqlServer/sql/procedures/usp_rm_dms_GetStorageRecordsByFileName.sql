-- Stand-in for the database procedure: the stored files named in p_list (comma-separated) on server p_server (empty
-- for any) of folios of the file given (p_file_ind, p_file_no; empty or 0 for any) written between the dates given,
-- of the register types p_mfo_reg_types lists (empty for all); p_max_records 0 gives all (DmsDataSet.FolioDocument).
-- Only files of folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote the folio.
-- @p_list varchar
-- @p_sec_levels varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_mfo_reg_types varchar
-- @p_userid varchar
-- @p_max_records int
-- @p_server varchar
-- @p_file_ind varchar
-- @p_file_no int
SELECT d.* FROM vw_FolioDocument d JOIN Matter_Folios f ON f.Folio_No = d.fs_folio_no
WHERE instr(',' || @p_list || ',', ',' || d.fs_file_name || ',') > 0 AND (ifnull(@p_server, '') = '' OR d.fs_server = @p_server)
  AND (ifnull(@p_file_ind, '') = '' OR f.mfo_file_ind = @p_file_ind) AND (ifnull(@p_file_no, 0) = 0 OR f.mfo_matter = @p_file_no)
  AND (@p_date_from IS NULL OR f.mfo_date_crt >= @p_date_from) AND (@p_date_to IS NULL OR f.mfo_date_crt <= @p_date_to)
  AND (ifnull(@p_mfo_reg_types, '') = '' OR instr(',' || replace(@p_mfo_reg_types, ' ', '') || ',', ',' || f.mfo_reg_type || ',') > 0)
  AND (ifnull(d.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || d.mfo_sec_level || ',') > 0
    OR (d.mfo_sec_level = '$' AND upper(d.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, d.fs_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

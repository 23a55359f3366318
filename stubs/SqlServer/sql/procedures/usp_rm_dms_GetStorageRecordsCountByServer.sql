-- Stand-in for the database procedure: how many folios have stored files on server p_server of folios written between
-- the dates given (null for open), of the register types p_mfo_reg_types lists (empty for all), made from template
-- p_precedent_type and of the file given (p_file_ind, p_file_no) when those are given (a count). Only files of folios
-- the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when p_userid wrote the
-- folio.
-- @p_server varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_mfo_reg_types varchar
-- @p_precedent_type varchar
-- @p_file_ind varchar
-- @p_file_no int
-- @p_sec_levels varchar
-- @p_userid varchar
SELECT count(DISTINCT f.Folio_No) FROM vw_FolioDocument d JOIN Matter_Folios f ON f.Folio_No = d.fs_folio_no
WHERE d.fs_server = @p_server AND (@p_date_from IS NULL OR f.mfo_date_crt >= @p_date_from) AND (@p_date_to IS NULL OR f.mfo_date_crt <= @p_date_to)
  AND (ifnull(@p_mfo_reg_types, '') = '' OR instr(',' || replace(@p_mfo_reg_types, ' ', '') || ',', ',' || f.mfo_reg_type || ',') > 0)
  AND (ifnull(@p_precedent_type, '') = '' OR f.mfo_type = @p_precedent_type)
  AND (ifnull(@p_file_ind, '') = '' OR f.mfo_file_ind = @p_file_ind) AND (ifnull(@p_file_no, 0) = 0 OR f.mfo_matter = @p_file_no)
  AND (ifnull(d.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || d.mfo_sec_level || ',') > 0
    OR (d.mfo_sec_level = '$' AND upper(d.mfo_author) = upper(@p_userid)));

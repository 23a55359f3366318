-- Stand-in for the database procedure: the stored files numbered in p_list (comma-separated) of folios written
-- between the two dates, of the register types p_mfo_reg_types lists (empty for all); p_max_records 0 gives all
-- (DmsDataSet.FolioDocument). Only files of folios the user may see: no security level, a level among p_sec_levels
-- (comma-separated), or '$' when p_userid wrote the folio.
-- @p_list varchar
-- @p_sec_levels varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_mfo_reg_types varchar
-- @p_userid varchar
-- @p_max_records int
SELECT d.* FROM vw_FolioDocument d JOIN Matter_Folios f ON f.Folio_No = d.fs_folio_no
WHERE instr(',' || replace(@p_list, ' ', '') || ',', ',' || d.fs_id || ',') > 0 AND (@p_date_from IS NULL OR f.mfo_date_crt >= @p_date_from) AND (@p_date_to IS NULL OR f.mfo_date_crt <= @p_date_to)
  AND (ifnull(@p_mfo_reg_types, '') = '' OR instr(',' || replace(@p_mfo_reg_types, ' ', '') || ',', ',' || f.mfo_reg_type || ',') > 0)
  AND (ifnull(d.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || d.mfo_sec_level || ',') > 0
    OR (d.mfo_sec_level = '$' AND upper(d.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, d.fs_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

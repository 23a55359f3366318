-- Stand-in for the database procedure: the folios sent or received between the two dates, of the register types
-- p_mfo_reg_types lists (comma-separated; empty for all), newest first; p_max_records 0 gives all
-- (FoliosDataSet.Folios). Only folios the user may see: no security level, a level among p_sec_levels
-- (comma-separated), or '$' when p_userid wrote it.
-- @p_mfo_reg_types varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_sec_levels varchar
-- @p_userid varchar
-- @p_max_records int
SELECT f.* FROM vw_Folios f
WHERE (@p_date_from IS NULL OR f.mfo_date_sr >= @p_date_from) AND (@p_date_to IS NULL OR f.mfo_date_sr <= @p_date_to)
  AND (ifnull(@p_mfo_reg_types, '') = '' OR instr(',' || replace(@p_mfo_reg_types, ' ', '') || ',', ',' || f.mfo_reg_type || ',') > 0)
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_sr DESC, f.Folio_No DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

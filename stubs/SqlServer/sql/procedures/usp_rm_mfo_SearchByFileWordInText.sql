-- Stand-in for the database procedure (a full-text search there): the folios whose text holds every word of
-- p_wt_text (quotes, '*' and brackets dropped; the operators AND, OR, NOT and NEAR ignored),
-- of the register types p_mfo_reg_types lists (comma-separated; empty for all), written between the dates given,
-- of the file given (p_file_ind, p_file_no; empty or 0 for any), made from template p_precedent_type (empty for
-- any), that the user may see (no security level, a level among p_sec_levels, or '$' written by p_userid); newest
-- first, p_max_records 0 gives all.
-- Rows of FoliosDataSet.Folios; p_truncated_data 'Y' is for callers that read only Folio_No and mfo_date_crt.
-- @p_wt_text varchar
-- @p_mfo_reg_types varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_file_ind varchar
-- @p_file_no int
-- @p_precedent_type varchar
-- @p_sec_levels varchar
-- @p_userid varchar
-- @p_max_records int
-- @p_truncated_data varchar
WITH RECURSIVE w(word, rest) AS (
  SELECT '', trim(replace(replace(replace(replace(upper(@p_wt_text), '"', ' '), '*', ' '), '(', ' '), ')', ' ')) || ' '
  UNION ALL
  SELECT substr(rest, 1, instr(rest, ' ') - 1), ltrim(substr(rest, instr(rest, ' ') + 1)) FROM w WHERE rest <> '')
SELECT f.* FROM vw_Folios f
WHERE NOT EXISTS (SELECT 1 FROM w WHERE word NOT IN ('', 'AND', 'OR', 'NOT', 'NEAR') AND instr(upper(f.wt_text), word) = 0)
  AND (ifnull(@p_mfo_reg_types, '') = '' OR instr(',' || replace(@p_mfo_reg_types, ' ', '') || ',', ',' || f.mfo_reg_type || ',') > 0)
  AND (@p_date_from IS NULL OR f.mfo_date_crt >= @p_date_from) AND (@p_date_to IS NULL OR f.mfo_date_crt <= @p_date_to)
  AND (ifnull(@p_file_ind, '') = '' OR f.mfo_file_ind = @p_file_ind) AND (ifnull(@p_file_no, 0) = 0 OR f.mfo_matter = @p_file_no)
  AND (ifnull(@p_precedent_type, '') = '' OR f.mfo_type = @p_precedent_type)
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: a matter's folios whose folio number starts with p_folio_no, by folio number,
-- those of no security level or a level among p_sec_levels; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_folio_no varchar
-- @p_sec_levels varchar
-- @p_max_records int
SELECT * FROM ls_Folios
WHERE lfo_matter = @p_lfo_matter AND CAST(folio_no AS text) LIKE ifnull(@p_folio_no, '') || '%'
  AND (ifnull(lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || lfo_sec_level || ',') > 0)
ORDER BY folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: a matter's folios whose document number matches the pattern p_lfo_document_no
-- (the caller's blanks already turned into % and one added at its end; null matches all), by document number, those
-- of no security level or a level among p_lfo_sec_levels; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_lfo_document_no varchar
-- @p_lfo_sec_levels varchar
-- @p_max_records int
SELECT * FROM ls_Folios
WHERE lfo_matter = @p_lfo_matter AND lfo_document_no LIKE ifnull(@p_lfo_document_no, '%')
  AND (ifnull(lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_lfo_sec_levels, '') || ',', ',' || lfo_sec_level || ',') > 0)
ORDER BY lfo_document_no, folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

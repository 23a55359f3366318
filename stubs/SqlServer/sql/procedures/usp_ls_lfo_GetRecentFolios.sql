-- Stand-in for the database procedure: a matter's folios last changed first, those of no security level or a level
-- among p_sec_levels (comma-separated); p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_sec_levels varchar
-- @p_max_records int
SELECT * FROM ls_Folios
WHERE lfo_matter = @p_lfo_matter
  AND (ifnull(lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || lfo_sec_level || ',') > 0)
ORDER BY lfo_act_date DESC, folio_no DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

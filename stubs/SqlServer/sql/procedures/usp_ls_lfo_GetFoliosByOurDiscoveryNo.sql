-- Stand-in for the database procedure: a matter's folios whose discovery number (ours) starts with p_lfo_our_disc,
-- by that number, those of no security level or a level among p_sec_levels; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_lfo_our_disc varchar
-- @p_sec_levels varchar
-- @p_max_records int
SELECT * FROM ls_Folios
WHERE lfo_matter = @p_lfo_matter AND lfo_our_disc LIKE ifnull(@p_lfo_our_disc, '') || '%'
  AND (ifnull(lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || lfo_sec_level || ',') > 0)
ORDER BY lfo_our_disc, folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: a matter's folios with a notation (ls_Notations) whose text holds p_notation,
-- by document number; those of no security level, a level among p_lfo_sec_levels, or the private level '$' of folios
-- p_act_user entered; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_notation varchar
-- @p_lfo_sec_levels varchar
-- @p_act_user varchar
-- @p_max_records int
SELECT * FROM ls_Folios f
WHERE f.lfo_matter = @p_lfo_matter
  AND EXISTS (SELECT 1 FROM ls_Notations n WHERE n.folio_no = f.folio_no AND n.no_info7 LIKE '%' || ifnull(@p_notation, '') || '%')
  AND (ifnull(f.lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_lfo_sec_levels, '') || ',', ',' || f.lfo_sec_level || ',') > 0
    OR (f.lfo_sec_level = '$' AND upper(f.lfo_ins_user) = upper(@p_act_user)))
ORDER BY f.lfo_document_no, f.folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

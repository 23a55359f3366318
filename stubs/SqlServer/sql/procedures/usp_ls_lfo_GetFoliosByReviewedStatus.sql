-- Stand-in for the database procedure: a matter's folios by review: p_reviewed 'Y' those reviewed (lfo_review_date)
-- from p_lfo_review_date_from to p_lfo_review_date_to by p_lfo_reviewed_by (anyone when ''), 'N' those not reviewed;
-- by document number, those of no security level, a level among p_lfo_sec_levels, or the private level '$' of folios
-- p_act_user entered; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_reviewed varchar
-- @p_lfo_review_date_from datetime
-- @p_lfo_review_date_to datetime
-- @p_lfo_reviewed_by varchar
-- @p_lfo_sec_levels varchar
-- @p_act_user varchar
-- @p_max_records int
SELECT * FROM ls_Folios f
WHERE f.lfo_matter = @p_lfo_matter
  AND (CASE WHEN @p_reviewed = 'Y' THEN f.lfo_review_date >= @p_lfo_review_date_from AND f.lfo_review_date <= @p_lfo_review_date_to
      AND (ifnull(@p_lfo_reviewed_by, '') = '' OR upper(f.lfo_reviewed_by) = upper(@p_lfo_reviewed_by))
    ELSE f.lfo_review_date IS NULL END)
  AND (ifnull(f.lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_lfo_sec_levels, '') || ',', ',' || f.lfo_sec_level || ',') > 0
    OR (f.lfo_sec_level = '$' AND upper(f.lfo_ins_user) = upper(@p_act_user)))
ORDER BY f.lfo_document_no, f.folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: as usp_gl_glb_SearchBy, with the reference matched whole.
-- @p_glb_bk_code varchar
-- @p_glb_ref varchar
-- @p_glb_date datetime
-- @p_glb_amount decimal
-- @p_reconciled_ind varchar
-- @p_max_records int
SELECT * FROM gl_bank_rec WHERE glb_bk_code = @p_glb_bk_code
  AND (@p_glb_ref IS NULL OR glb_ref = @p_glb_ref) AND (@p_glb_date IS NULL OR date(glb_date) = date(@p_glb_date))
  AND (@p_glb_amount IS NULL OR round(glb_amount, 2) = round(@p_glb_amount, 2))
  AND (ifnull(@p_reconciled_ind, '') NOT IN ('Y', 'N') OR glb_rec_flag = @p_reconciled_ind)
ORDER BY glb_date, glb_id LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

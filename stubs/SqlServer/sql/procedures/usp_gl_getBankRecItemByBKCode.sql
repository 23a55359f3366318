-- Stand-in for the database procedure: a bank's cash book items reconciled (p_glb_rec_flag 'Y') or not ('N'), in date order.
-- @p_glb_bk_code varchar
-- @p_glb_rec_flag varchar
-- @p_max_records int
SELECT * FROM gl_bank_rec WHERE glb_bk_code = @p_glb_bk_code AND glb_rec_flag = @p_glb_rec_flag
ORDER BY glb_date, glb_id LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

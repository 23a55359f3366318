-- Stand-in for the database procedure: brings an item forward into a bank's cash book, unreconciled and with no GL
-- transaction behind it (error 50000 for an unknown bank).
-- @p_glb_amount decimal
-- @p_glb_bk_code varchar
-- @p_glb_date datetime
-- @p_glb_nar varchar
-- @p_glb_rec_ref varchar
-- @p_glb_ref varchar
-- @p_glb_type varchar
SELECT 'Bank ' || ifnull(@p_glb_bk_code, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @p_glb_bk_code);
INSERT INTO gl_bank_rec (glb_bk_code, glb_date, glb_ref, glb_nar, glb_amount, glb_type, glb_rec_flag, glb_rec_ref, glb_act_date)
VALUES (@p_glb_bk_code, @p_glb_date, @p_glb_ref, @p_glb_nar, @p_glb_amount, @p_glb_type, 'N', @p_glb_rec_ref, datetime('now', 'localtime'));

-- Stand-in for the database procedure: enters a GL transaction on a bank's account (glf_bank_no) into that bank's cash
-- book, unreconciled, with the reconciliation reference given; returns the new cash book item's id.
-- @p_glf_ID int
-- @p_glb_rec_ref varchar
-- @p_user_id varchar
SELECT 'GL transaction ' || ifnull(@p_glf_ID, '') || ' is not on a bank.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM gl_history WHERE glf_ID = @p_glf_ID AND ifnull(glf_bank_no, '') <> '');
INSERT INTO gl_bank_rec (glb_bk_code, glb_date, glb_ref, glb_nar, glb_amount, glb_type, glb_rec_flag, glb_rec_ref, glb_glf_id, glb_act_date, glb_act_user)
SELECT glf_bank_no, glf_date, glf_ref, glf_nar, glf_amount, glf_type, 'N', @p_glb_rec_ref, glf_ID, datetime('now', 'localtime'), @p_user_id
FROM gl_history WHERE glf_ID = @p_glf_ID;
SELECT last_insert_rowid() AS glb_id;

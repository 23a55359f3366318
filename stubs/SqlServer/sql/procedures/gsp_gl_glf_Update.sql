-- Stand-in for the database procedure: saves one GL transaction. 'Add' posts it to an account of the chart (error 50000
-- for an unknown account) and returns its new id; 'Modify' rewrites it and 'UPDNARDATE' changes only its narrative and
-- date, both if its action date is still the one read.
-- @p_action varchar
-- @p_glf_id int OUTPUT
-- @p_glf_acct_no varchar
-- @p_glf_act_date datetime
-- @p_glf_act_user varchar
-- @p_glf_amount money
-- @p_glf_audit_no int
-- @p_glf_bank_no varchar
-- @p_glf_br_trans_no int
-- @p_glf_date datetime
-- @p_glf_jrnl_no varchar
-- @p_glf_nar varchar
-- @p_glf_pno int
-- @p_glf_ref varchar
-- @p_glf_source_no int
-- @p_glf_type varchar
-- @p_glf_ybd datetime
-- @p_glf_year_ind varchar
-- @p_glf_gst_status varchar
-- @p_glf_parentId int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The GL account ' || ifnull(@p_glf_acct_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @p_glf_acct_no);
SELECT 'The GL transaction was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM gl_history WHERE glf_ID = @p_glf_id AND glf_act_date = @p_glf_act_date);
INSERT INTO gl_history (glf_acct_no, glf_act_date, glf_act_user, glf_amount, glf_audit_no, glf_bank_no, glf_br_trans_no, glf_date,
  glf_jrnl_no, glf_nar, glf_pno, glf_ref, glf_source_no, glf_type, glf_ybd, glf_year_ind, glf_gst_status, glf_parentId)
SELECT @p_glf_acct_no, @now, @p_glf_act_user, @p_glf_amount, ifnull(@p_glf_audit_no, 0), @p_glf_bank_no, @p_glf_br_trans_no, @p_glf_date,
  @p_glf_jrnl_no, @p_glf_nar, @p_glf_pno, @p_glf_ref, @p_glf_source_no, @p_glf_type, @p_glf_ybd, @p_glf_year_ind, @p_glf_gst_status,
  @p_glf_parentId
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_glf_id" WHERE @p_action = 'Add';
UPDATE gl_history SET glf_acct_no = @p_glf_acct_no, glf_amount = @p_glf_amount, glf_audit_no = ifnull(@p_glf_audit_no, 0),
  glf_bank_no = @p_glf_bank_no, glf_br_trans_no = @p_glf_br_trans_no, glf_jrnl_no = @p_glf_jrnl_no, glf_pno = @p_glf_pno,
  glf_ref = @p_glf_ref, glf_source_no = @p_glf_source_no, glf_type = @p_glf_type, glf_ybd = @p_glf_ybd, glf_year_ind = @p_glf_year_ind,
  glf_gst_status = @p_glf_gst_status, glf_parentId = @p_glf_parentId
WHERE @p_action = 'Modify' AND glf_ID = @p_glf_id;
UPDATE gl_history SET glf_nar = @p_glf_nar, glf_date = @p_glf_date, glf_act_date = @now, glf_act_user = @p_glf_act_user
WHERE @p_action IN ('Modify', 'UPDNARDATE') AND glf_ID = @p_glf_id;

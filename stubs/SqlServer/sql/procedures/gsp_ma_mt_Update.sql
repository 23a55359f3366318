-- Stand-in for the database procedure: saves one line of a trust journal. 'Add' inserts it unless it would leave the
-- matter's fund overdrawn (error 50000; 'AddJournal' posts it regardless); any other action updates the line of
-- p_mt_id if its action date is still the one read (error 50000 if not). The matter must exist.
-- @p_action varchar
-- @p_mt_nar varchar
-- @p_mt_act_date datetime
-- @p_mt_act_user varchar
-- @p_mt_amount decimal
-- @p_mt_audit_no int
-- @p_mt_bnk_bal decimal
-- @p_mt_bnk_no varchar
-- @p_mt_cl_date datetime
-- @p_mt_date datetime
-- @p_mt_db_acct varchar
-- @p_mt_db_bank varchar
-- @p_mt_db_br varchar
-- @p_mt_db_name varchar
-- @p_mt_flag varchar
-- @p_mt_fund_no varchar
-- @p_mt_gst decimal
-- @p_mt_id int
-- @p_mt_jrnl_no varchar
-- @p_mt_matter int
-- @p_mt_mrn varchar
-- @p_mt_name varchar
-- @p_mt_person_no varchar
-- @p_mt_pno int
-- @p_mt_ref_no varchar
-- @p_mt_source_no int
-- @p_mt_sys varchar
-- @p_mt_tr_type varchar
-- @p_mt_trt_bal decimal
-- @p_mt_voucher int
-- @p_mt_ybd datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @p_mt_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_mt_matter);
SELECT 'The journal overdraws the trust funds of matter ' || @p_mt_matter || '.' AS "@error"
WHERE @p_action = 'Add' AND @p_mt_amount > 0
  AND (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @p_mt_matter AND ifnull(mt_fund_no, '') = ifnull(@p_mt_fund_no, '')) + @p_mt_amount > 0;
SELECT 'The trust transaction was changed or deleted by another user.' AS "@error"
WHERE @p_action NOT IN ('Add', 'AddJournal') AND NOT EXISTS (SELECT 1 FROM Trust_History WHERE mt_ID = @p_mt_id AND mt_act_date = @p_mt_act_date);
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_audit_no, mt_bnk_bal, mt_bnk_no, mt_cl_date, mt_date, mt_db_acct, mt_db_bank,
  mt_db_br, mt_db_name, mt_flag, mt_fund_no, mt_gst, mt_jrnl_no, mt_matter, mt_mrn, mt_name, mt_nar, mt_person_no, mt_pno, mt_ref_no,
  mt_source_no, mt_sys, mt_tr_type, mt_trt_bal, mt_voucher, mt_ybd)
SELECT @now, @p_mt_act_user, @p_mt_amount, @p_mt_audit_no, @p_mt_bnk_bal, @p_mt_bnk_no, @p_mt_cl_date, @p_mt_date, @p_mt_db_acct, @p_mt_db_bank,
  @p_mt_db_br, @p_mt_db_name, @p_mt_flag, ifnull(@p_mt_fund_no, ''), @p_mt_gst, @p_mt_jrnl_no, @p_mt_matter, @p_mt_mrn, @p_mt_name, @p_mt_nar,
  @p_mt_person_no, @p_mt_pno, @p_mt_ref_no, @p_mt_source_no, @p_mt_sys, @p_mt_tr_type, @p_mt_trt_bal, @p_mt_voucher, @p_mt_ybd
WHERE @p_action IN ('Add', 'AddJournal');
UPDATE Trust_History SET mt_act_date = @now, mt_act_user = @p_mt_act_user, mt_cl_date = @p_mt_cl_date, mt_date = @p_mt_date,
  mt_db_acct = @p_mt_db_acct, mt_db_bank = @p_mt_db_bank, mt_db_br = @p_mt_db_br, mt_db_name = @p_mt_db_name, mt_flag = @p_mt_flag,
  mt_jrnl_no = @p_mt_jrnl_no, mt_name = @p_mt_name, mt_nar = @p_mt_nar, mt_pno = @p_mt_pno, mt_ref_no = @p_mt_ref_no, mt_ybd = @p_mt_ybd
WHERE @p_action NOT IN ('Add', 'AddJournal') AND mt_ID = @p_mt_id;

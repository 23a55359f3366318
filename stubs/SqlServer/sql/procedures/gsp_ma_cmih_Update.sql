-- Stand-in for the database procedure: saves one transaction of a matter's trust investment (p_cmih_matter and its
-- investment number p_cmih_min). 'Add' inserts it and moves the investment's amount (cmic_amount) by it; 'Modify'
-- updates the transaction of p_cmih_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cmih_act_dat datetime
-- @p_cmih_act_usr varchar
-- @p_cmih_amount decimal
-- @p_cmih_audit_no int
-- @p_cmih_bal decimal
-- @p_cmih_date datetime
-- @p_cmih_details varchar
-- @p_cmih_id int
-- @p_cmih_jrnl_no varchar
-- @p_cmih_matter int
-- @p_cmih_min int
-- @p_cmih_pno int
-- @p_cmih_ref_no varchar
-- @p_cmih_tr_type varchar
-- @p_cmih_ybd datetime
-- @p_cmih_authorised_by varchar
-- @p_cmih_db_acct varchar
-- @p_cmih_db_name varchar
-- @p_cmih_credited varchar
-- @p_cmih_print varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Investment ' || ifnull(@p_cmih_min, '') || ' of matter ' || ifnull(@p_cmih_matter, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Investments WHERE cmi_matter = @p_cmih_matter AND cmi_min = @p_cmih_min);
SELECT 'The investment transaction was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Investment_History WHERE cmih_ID = @p_cmih_id AND cmih_act_dat = @p_cmih_act_dat);
INSERT INTO Investment_History (cmih_act_dat, cmih_act_usr, cmih_amount, cmih_audit_no, cmih_authorised_by, cmih_bal, cmih_credited,
  cmih_date, cmih_db_acct, cmih_db_name, cmih_details, cmih_jrnl_no, cmih_matter, cmih_min, cmih_pno, cmih_print, cmih_ref_no,
  cmih_tr_type, cmih_ybd)
SELECT @now, @p_cmih_act_usr, @p_cmih_amount, @p_cmih_audit_no, @p_cmih_authorised_by,
  ifnull((SELECT cmic_amount FROM Investments WHERE cmi_matter = @p_cmih_matter AND cmi_min = @p_cmih_min), 0) + @p_cmih_amount,
  @p_cmih_credited, @p_cmih_date, @p_cmih_db_acct, @p_cmih_db_name, @p_cmih_details, @p_cmih_jrnl_no, @p_cmih_matter, @p_cmih_min,
  @p_cmih_pno, @p_cmih_print, @p_cmih_ref_no, @p_cmih_tr_type, @p_cmih_ybd
WHERE @p_action = 'Add';
UPDATE Investments SET cmic_amount = ifnull(cmic_amount, 0) + @p_cmih_amount
WHERE @p_action = 'Add' AND cmi_matter = @p_cmih_matter AND cmi_min = @p_cmih_min;
UPDATE Investment_History SET cmih_act_dat = @now, cmih_act_usr = @p_cmih_act_usr, cmih_authorised_by = @p_cmih_authorised_by,
  cmih_credited = @p_cmih_credited, cmih_date = @p_cmih_date, cmih_db_acct = @p_cmih_db_acct, cmih_db_name = @p_cmih_db_name,
  cmih_details = @p_cmih_details, cmih_jrnl_no = @p_cmih_jrnl_no, cmih_pno = @p_cmih_pno, cmih_print = @p_cmih_print,
  cmih_ref_no = @p_cmih_ref_no, cmih_ybd = @p_cmih_ybd
WHERE @p_action = 'Modify' AND cmih_ID = @p_cmih_id;

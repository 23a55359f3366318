-- Stand-in for the database procedure: saves one investment of a matter. p_action 'Add' inserts it under the
-- investment number p_cmi_min (the matter's next number when 0) and returns that number; 'Modify' updates it (by
-- p_cmi_id) if its action date is still the one read. Error 50000 when the date differs, the investment no
-- longer exists or the matter does not exist. Both stamp a new action date.
-- @p_action varchar
-- @p_cmi_acct_nam varchar
-- @p_cmi_acct_no varchar
-- @p_cmi_act_date datetime
-- @p_cmi_act_usr varchar
-- @p_cmi_bank varchar
-- @p_cmi_date_inv datetime
-- @p_cmi_details varchar
-- @p_cmi_id int
-- @p_cmi_int_rate decimal(15,4)
-- @p_cmi_other_investor varchar
-- @p_cmi_mat_date datetime
-- @p_cmi_matter int
-- @p_cmi_min int OUTPUT
-- @p_cmi_person varchar
-- @p_cmi_tax_no varchar
-- @p_cmi_tax_no2 varchar
-- @p_cmi_type varchar
-- @p_cmi_pay_type varchar
-- @p_cmi_pay_acc_no varchar
-- @p_cmi_pay_acc_nam varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The investment was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Investments WHERE cmi_id = @p_cmi_id AND (@p_cmi_act_date IS NULL OR cmi_act_date = @p_cmi_act_date));
SELECT 'Matter ' || ifnull(@p_cmi_matter, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cmi_matter);
SELECT (SELECT ifnull(max(cmi_min), 0) + 1 FROM Investments WHERE cmi_matter = @p_cmi_matter) AS "@p_cmi_min"
WHERE @p_action = 'Add' AND ifnull(@p_cmi_min, 0) = 0;
INSERT INTO Investments (cmi_act_date, cmi_act_usr, cmi_acct_nam, cmi_acct_no, cmi_bank, cmi_date_inv,
  cmi_details, cmi_int_rate, cmi_other_investor, cmi_mat_date, cmi_matter, cmi_min, cmi_person, cmi_tax_no,
  cmi_tax_no2, cmi_type, cmi_pay_type, cmi_pay_acc_no, cmi_pay_acc_nam)
SELECT @now, @p_cmi_act_usr, @p_cmi_acct_nam, @p_cmi_acct_no, @p_cmi_bank, @p_cmi_date_inv, @p_cmi_details,
  @p_cmi_int_rate, @p_cmi_other_investor, @p_cmi_mat_date, @p_cmi_matter, @p_cmi_min, @p_cmi_person,
  @p_cmi_tax_no, @p_cmi_tax_no2, @p_cmi_type, @p_cmi_pay_type, @p_cmi_pay_acc_no,
  @p_cmi_pay_acc_nam WHERE @p_action = 'Add';
UPDATE Investments SET cmi_act_date = @now, cmi_act_usr = @p_cmi_act_usr, cmi_acct_nam = @p_cmi_acct_nam,
  cmi_acct_no = @p_cmi_acct_no, cmi_bank = @p_cmi_bank, cmi_date_inv = @p_cmi_date_inv,
  cmi_details = @p_cmi_details, cmi_int_rate = @p_cmi_int_rate, cmi_other_investor = @p_cmi_other_investor,
  cmi_mat_date = @p_cmi_mat_date, cmi_matter = @p_cmi_matter, cmi_min = @p_cmi_min, cmi_person = @p_cmi_person,
  cmi_tax_no = @p_cmi_tax_no, cmi_tax_no2 = @p_cmi_tax_no2, cmi_type = @p_cmi_type,
  cmi_pay_type = @p_cmi_pay_type, cmi_pay_acc_no = @p_cmi_pay_acc_no, cmi_pay_acc_nam = @p_cmi_pay_acc_nam
WHERE @p_action = 'Modify' AND cmi_id = @p_cmi_id;

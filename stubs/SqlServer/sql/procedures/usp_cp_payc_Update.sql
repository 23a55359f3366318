-- Stand-in for the database procedure: saves one creditor voucher. p_action 'Add' inserts it under its voucher number
-- (which is also its id); 'Modify' updates the voucher of p_csp_id if its action date is still the one read (error
-- 50000 if not) and it is not yet paid. The voucher's bank must exist. p_office and the investment overrides (a
-- third-party payment's matter and investment) are taken as the caller sends them.
-- @p_action varchar
-- @p_csp_abn varchar
-- @p_csp_tax_file_no varchar
-- @p_csp_act_date datetime
-- @p_csp_act_usr varchar
-- @p_csp_amount decimal
-- @p_csp_bank_no varchar
-- @p_csp_chq_no int
-- @p_csp_client varchar
-- @p_csp_date datetime
-- @p_csp_details varchar
-- @p_csp_due_dat datetime
-- @p_csp_gst_paid decimal
-- @p_csp_id int
-- @p_overrideInvestmentMatterId int = NULL
-- @p_overrideInvestmentId int = NULL
-- @p_csp_manual varchar
-- @p_csp_payee varchar
-- @p_csp_ref_no varchar
-- @p_csp_voucher int
-- @p_office varchar
-- @p_csp_analysis varchar
-- @p_csp_particulars varchar
-- @p_csp_reference varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bank ' || ifnull(@p_csp_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @p_csp_bank_no);
SELECT 'The voucher was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Voucher WHERE csp_id = @p_csp_id AND csp_act_date = @p_csp_act_date);
SELECT 'Voucher ' || csp_voucher || ' has been paid and cannot be changed.' AS "@error" FROM Voucher
WHERE @p_action = 'Modify' AND csp_id = @p_csp_id AND csp_chq_no <> 0;
INSERT INTO Voucher (csp_id, csp_abn, csp_act_date, csp_act_usr, csp_amount, csp_analysis, csp_bank_no, csp_chq_no, csp_client,
  csp_date, csp_details, csp_due_dat, csp_gst_paid, csp_manual, csp_particulars, csp_payee, csp_ref_no, csp_reference,
  csp_tax_file_no, csp_voucher, csp_office)
SELECT @p_csp_voucher, @p_csp_abn, @now, @p_csp_act_usr, @p_csp_amount, @p_csp_analysis, @p_csp_bank_no, ifnull(@p_csp_chq_no, 0),
  @p_csp_client, @p_csp_date, @p_csp_details, @p_csp_due_dat, @p_csp_gst_paid, @p_csp_manual, @p_csp_particulars, @p_csp_payee,
  @p_csp_ref_no, @p_csp_reference, @p_csp_tax_file_no, @p_csp_voucher, @p_office
WHERE @p_action = 'Add';
UPDATE Voucher SET csp_abn = @p_csp_abn, csp_act_date = @now, csp_act_usr = @p_csp_act_usr, csp_amount = @p_csp_amount,
  csp_analysis = @p_csp_analysis, csp_bank_no = @p_csp_bank_no, csp_client = @p_csp_client, csp_date = @p_csp_date,
  csp_details = @p_csp_details, csp_due_dat = @p_csp_due_dat, csp_gst_paid = @p_csp_gst_paid, csp_manual = @p_csp_manual,
  csp_particulars = @p_csp_particulars, csp_payee = @p_csp_payee, csp_ref_no = @p_csp_ref_no, csp_reference = @p_csp_reference,
  csp_tax_file_no = @p_csp_tax_file_no
WHERE @p_action = 'Modify' AND csp_id = @p_csp_id;

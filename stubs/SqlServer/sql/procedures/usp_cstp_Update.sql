-- Stand-in for the database procedure: saves a cash receipt. p_action 'Add' inserts it under its transaction number
-- p_csr_rec_no and banks its amount (the bank's balances go up); 'Modify' updates the receipt of p_csr_id if its
-- action date is still the one read (error 50000 if not) and it has not been reversed. The bank must exist.
-- @p_action varchar
-- @p_csr_act_date datetime
-- @p_csr_act_usr varchar
-- @p_csr_amount decimal
-- @p_csr_bank_no varchar
-- @p_csr_chq_bank varchar
-- @p_csr_chq_loc varchar
-- @p_csr_cl_date datetime
-- @p_csr_client varchar
-- @p_csr_date datetime
-- @p_csr_drawer varchar
-- @p_csr_id int
-- @p_csr_media varchar
-- @p_csr_office varchar
-- @p_csr_prec_no int
-- @p_csr_proc varchar
-- @p_csr_rec_no int
-- @p_csr_recd_fr varchar
-- @p_csr_rpf varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bank ' || ifnull(@p_csr_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @p_csr_bank_no);
SELECT 'The receipt was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Receipt WHERE csr_id = @p_csr_id AND csr_act_date = @p_csr_act_date);
SELECT 'Receipt ' || csr_rec_no || ' has been reversed.' AS "@error" FROM Receipt WHERE @p_action = 'Modify' AND csr_id = @p_csr_id AND csr_reversed = 'Y';
INSERT INTO Receipt (csr_act_date, csr_act_usr, csr_amount, csr_bank_no, csr_chq_bank, csr_chq_loc, csr_cl_date, csr_client, csr_date,
  csr_drawer, csr_media, csr_office, csr_prec_no, csr_proc, csr_rec_no, csr_recd_fr, csr_rpf)
SELECT @now, @p_csr_act_usr, @p_csr_amount, @p_csr_bank_no, @p_csr_chq_bank, @p_csr_chq_loc, @p_csr_cl_date, @p_csr_client, @p_csr_date,
  @p_csr_drawer, @p_csr_media, @p_csr_office, @p_csr_prec_no, @p_csr_proc, @p_csr_rec_no, @p_csr_recd_fr, @p_csr_rpf
WHERE @p_action = 'Add';
UPDATE Bank SET bk_cash_balance = bk_cash_balance + @p_csr_amount, bk_accrual_balance = bk_accrual_balance + @p_csr_amount
WHERE @p_action = 'Add' AND bk_bank = @p_csr_bank_no;
UPDATE Receipt SET csr_act_date = @now, csr_act_usr = @p_csr_act_usr, csr_chq_bank = @p_csr_chq_bank, csr_chq_loc = @p_csr_chq_loc,
  csr_cl_date = @p_csr_cl_date, csr_client = @p_csr_client, csr_date = @p_csr_date, csr_drawer = @p_csr_drawer, csr_media = @p_csr_media,
  csr_office = @p_csr_office, csr_prec_no = @p_csr_prec_no, csr_proc = @p_csr_proc, csr_recd_fr = @p_csr_recd_fr, csr_rpf = @p_csr_rpf
WHERE @p_action = 'Modify' AND csr_id = @p_csr_id;

-- Stand-in for the database procedure: reverses a bank's receipt transaction: each of its allocations gets a reversing
-- allocation (the amount negated, the reason in its details) that takes the money back from the matter's trust ledger
-- and controlled funds, and puts it back on the bill it paid; the bank's balances go down by the receipt's amount and
-- the receipt is marked reversed.
-- @w_login_user varchar
-- @w_bank_no varchar
-- @w_rec_no int
-- @w_reason varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Receipt ' || @w_rec_no || ' of bank ' || ifnull(@w_bank_no, '') || ' does not exist or has been reversed.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_rec_no = @w_rec_no AND csr_reversed <> 'Y');
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_matter, mt_nar, mt_person_no, mt_pno,
  mt_ref_no, mt_sys, mt_tr_type, mt_ybd)
SELECT @now, @w_login_user, a.cstd_amount, a.cstd_bank_no, date('now', 'localtime') || ' 00:00:00.000', ifnull(a.cstd_trust_fund, ''),
  a.cstd_matter, 'Reversal: ' || ifnull(@w_reason, ''), r.csr_client, a.cstd_pno, a.cstd_rec_no, 'CS', 'RR', a.cstd_ybd
FROM Receipt_Allocations a JOIN Receipt r ON r.csr_bank_no = a.cstd_bank_no AND r.csr_rec_no = a.cstd_rec_no
JOIN Bank b ON b.bk_bank = a.cstd_bank_no
WHERE a.cstd_bank_no = @w_bank_no AND a.cstd_rec_no = @w_rec_no AND b.bk_type = 1 AND ifnull(a.cstd_matter, 0) <> 0
  AND ifnull(a.cstd_tr_type, '') NOT IN ('TI', 'TP', 'TT', 'TC') AND ifnull(a.cstd_apply_inv, '') = '';
UPDATE Trust_Control SET mtc_amount = max(0, mtc_amount - (SELECT sum(a.cstd_amount) FROM Receipt_Allocations a
  WHERE a.cstd_bank_no = @w_bank_no AND a.cstd_rec_no = @w_rec_no AND a.cstd_matter = mtc_matter AND ifnull(a.cstd_trust_fund, '') = mtc_fund_no))
WHERE mtc_cl_date > @now AND EXISTS (SELECT 1 FROM Receipt_Allocations a WHERE a.cstd_bank_no = @w_bank_no AND a.cstd_rec_no = @w_rec_no
  AND a.cstd_matter = mtc_matter AND ifnull(a.cstd_trust_fund, '') = mtc_fund_no AND ifnull(a.cstd_apply_inv, '') = '');
UPDATE OpenItem SET moi_balance = moi_balance + (SELECT sum(a.cstd_amount) FROM Receipt_Allocations a WHERE a.cstd_bank_no = @w_bank_no
  AND a.cstd_rec_no = @w_rec_no AND a.cstd_apply_inv = moi_ref_no AND a.cstd_matter = moi_matter),
  moi_total_credits = moi_total_credits - (SELECT sum(a.cstd_amount) FROM Receipt_Allocations a WHERE a.cstd_bank_no = @w_bank_no
  AND a.cstd_rec_no = @w_rec_no AND a.cstd_apply_inv = moi_ref_no AND a.cstd_matter = moi_matter)
WHERE EXISTS (SELECT 1 FROM Receipt_Allocations a WHERE a.cstd_bank_no = @w_bank_no AND a.cstd_rec_no = @w_rec_no
  AND a.cstd_apply_inv = moi_ref_no AND a.cstd_matter = moi_matter);
INSERT INTO Receipt_Allocations (cstd_act_dat, cstd_act_usr, cstd_amount, cstd_apply_inv, cstd_audit_no, cstd_bank_no, cstd_date, cstd_details,
  cstd_gl_acct, cstd_matter, cstd_min, cstd_od_ind, cstd_pno, cstd_rec_no, cstd_tr_type, cstd_trust_fund, cstd_ybd)
SELECT @now, @w_login_user, -cstd_amount, cstd_apply_inv, cstd_audit_no, cstd_bank_no, date('now', 'localtime') || ' 00:00:00.000',
  'Reversal: ' || ifnull(@w_reason, ''), cstd_gl_acct, cstd_matter, cstd_min, cstd_od_ind, cstd_pno, cstd_rec_no, cstd_tr_type, cstd_trust_fund, cstd_ybd
FROM Receipt_Allocations WHERE cstd_bank_no = @w_bank_no AND cstd_rec_no = @w_rec_no ORDER BY cstd_ID;
UPDATE Bank SET bk_cash_balance = bk_cash_balance - (SELECT csr_amount FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_rec_no = @w_rec_no),
  bk_accrual_balance = bk_accrual_balance - (SELECT csr_amount FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_rec_no = @w_rec_no)
WHERE bk_bank = @w_bank_no;
UPDATE Receipt SET csr_reversed = 'Y', csr_act_date = @now, csr_act_usr = @w_login_user WHERE csr_bank_no = @w_bank_no AND csr_rec_no = @w_rec_no;

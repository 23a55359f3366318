-- Stand-in for the database procedure: saves one allocation of a receipt (p_cstd_rec_no of bank p_cstd_bank_no, which
-- must exist). 'Add' inserts it and posts it: to a matter of a trust bank, a trust receipt (not applied to a bill:
-- a credit in the matter's
-- trust ledger, clearing on the receipt's clearance date, and controlled funds until then); applied to a bill
-- (p_cstd_apply_inv), a payment off the bill's balance. 'Modify' updates the allocation of p_cstd_id if its action
-- date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cstd_act_dat datetime
-- @p_cstd_act_usr varchar
-- @p_cstd_amount decimal
-- @p_cstd_apply_inv varchar
-- @p_cstd_audit_no int
-- @p_cstd_bank_no varchar
-- @p_cstd_date datetime
-- @p_cstd_details varchar
-- @p_cstd_gl_acct varchar
-- @p_cstd_id int
-- @p_cstd_matter int
-- @p_cstd_min int
-- @p_cstd_od_ind varchar
-- @p_cstd_pno int
-- @p_cstd_rec_no int
-- @p_cstd_tr_type varchar
-- @p_cstd_trust_fund varchar
-- @p_cstd_ybd datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Receipt ' || @p_cstd_rec_no || ' of bank ' || ifnull(@p_cstd_bank_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Receipt WHERE csr_bank_no = @p_cstd_bank_no AND csr_rec_no = @p_cstd_rec_no);
SELECT 'Matter ' || @p_cstd_matter || ' does not exist.' AS "@error"
WHERE ifnull(@p_cstd_matter, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cstd_matter);
SELECT 'The receipt allocation was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Receipt_Allocations WHERE cstd_ID = @p_cstd_id AND cstd_act_dat = @p_cstd_act_dat);
INSERT INTO Receipt_Allocations (cstd_act_dat, cstd_act_usr, cstd_amount, cstd_apply_inv, cstd_audit_no, cstd_bank_no, cstd_date,
  cstd_details, cstd_gl_acct, cstd_matter, cstd_min, cstd_od_ind, cstd_pno, cstd_rec_no, cstd_tr_type, cstd_trust_fund, cstd_ybd)
SELECT @now, @p_cstd_act_usr, @p_cstd_amount, @p_cstd_apply_inv, @p_cstd_audit_no, @p_cstd_bank_no, @p_cstd_date, @p_cstd_details,
  @p_cstd_gl_acct, @p_cstd_matter, @p_cstd_min, @p_cstd_od_ind, @p_cstd_pno, @p_cstd_rec_no, @p_cstd_tr_type, @p_cstd_trust_fund, @p_cstd_ybd
WHERE @p_action = 'Add';
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_cl_date, mt_date, mt_fund_no, mt_matter, mt_name, mt_nar,
  mt_person_no, mt_pno, mt_ref_no, mt_sys, mt_tr_type, mt_ybd)
SELECT @now, @p_cstd_act_usr, -@p_cstd_amount, @p_cstd_bank_no, r.csr_cl_date, @p_cstd_date, ifnull(@p_cstd_trust_fund, ''), @p_cstd_matter,
  r.csr_recd_fr, @p_cstd_details, r.csr_client, @p_cstd_pno, @p_cstd_rec_no, 'CS', 'R', @p_cstd_ybd
FROM Receipt r JOIN Bank b ON b.bk_bank = r.csr_bank_no
WHERE @p_action = 'Add' AND r.csr_bank_no = @p_cstd_bank_no AND r.csr_rec_no = @p_cstd_rec_no AND b.bk_type = 1 AND ifnull(@p_cstd_matter, 0) <> 0
  AND ifnull(@p_cstd_tr_type, '') NOT IN ('TI', 'TP', 'TT', 'TC') AND ifnull(@p_cstd_apply_inv, '') = '';
INSERT OR IGNORE INTO Trust_Control (mtc_matter, mtc_fund_no, mtc_amount)
SELECT @p_cstd_matter, ifnull(@p_cstd_trust_fund, ''), 0 FROM Receipt r JOIN Bank b ON b.bk_bank = r.csr_bank_no
WHERE @p_action = 'Add' AND r.csr_bank_no = @p_cstd_bank_no AND r.csr_rec_no = @p_cstd_rec_no AND b.bk_type = 1 AND ifnull(@p_cstd_matter, 0) <> 0
  AND r.csr_cl_date > @now AND ifnull(@p_cstd_apply_inv, '') = '';
UPDATE Trust_Control SET mtc_amount = mtc_amount + @p_cstd_amount,
  mtc_cl_date = max(ifnull(mtc_cl_date, ''), (SELECT csr_cl_date FROM Receipt WHERE csr_bank_no = @p_cstd_bank_no AND csr_rec_no = @p_cstd_rec_no))
WHERE @p_action = 'Add' AND mtc_matter = @p_cstd_matter AND mtc_fund_no = ifnull(@p_cstd_trust_fund, '') AND ifnull(@p_cstd_apply_inv, '') = ''
  AND EXISTS (SELECT 1 FROM Receipt r JOIN Bank b ON b.bk_bank = r.csr_bank_no
              WHERE r.csr_bank_no = @p_cstd_bank_no AND r.csr_rec_no = @p_cstd_rec_no AND b.bk_type = 1 AND r.csr_cl_date > @now);
UPDATE OpenItem SET moi_balance = moi_balance - @p_cstd_amount, moi_total_credits = ifnull(moi_total_credits, 0) + @p_cstd_amount,
  moi_cr_date = @p_cstd_date
WHERE @p_action = 'Add' AND ifnull(@p_cstd_apply_inv, '') <> '' AND moi_ref_no = @p_cstd_apply_inv AND moi_matter = @p_cstd_matter;
UPDATE Receipt_Allocations SET cstd_act_dat = @now, cstd_act_usr = @p_cstd_act_usr, cstd_apply_inv = @p_cstd_apply_inv,
  cstd_date = @p_cstd_date, cstd_details = @p_cstd_details, cstd_gl_acct = @p_cstd_gl_acct, cstd_od_ind = @p_cstd_od_ind, cstd_pno = @p_cstd_pno,
  cstd_trust_fund = @p_cstd_trust_fund, cstd_ybd = @p_cstd_ybd
WHERE @p_action = 'Modify' AND cstd_ID = @p_cstd_id;

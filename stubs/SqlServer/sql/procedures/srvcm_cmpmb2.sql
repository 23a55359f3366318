-- Stand-in for the database procedure: bills a matter. The bill (w_ref_no, an open item owed by w_bill_entity, else
-- the matter's client) takes the unbilled fees (cost types other than D and AD) up to w_bill_datef and disbursements
-- (D) up to w_bill_dated (w_bill_opt 'F' fees only, 'D' disbursements only), with their GST; the costs are marked
-- billed (B) on it, the debtors ledger gets the bill and the matter's draft bill goes. With w_raise_transfer 'Y',
-- w_trust_cr of the matter's trust money (at most what it holds and the bill owes) pays the bill (type TT, as
-- srvcp_cpttgen transfers). Nothing is posted when w_message says why: no bill number, a number already used, or
-- nothing to bill; error 50000 when the matter does not exist.
-- @w_login_user varchar
-- @w_cma_matter int
-- @w_bill_entity varchar
-- @w_ref_no varchar
-- @w_print varchar
-- @w_bill_datef datetime
-- @w_bill_dated datetime
-- @w_bill_opt varchar
-- @w_fee_nar varchar
-- @w_bill_type varchar
-- @w_date_on_bill datetime
-- @w_trust_cr decimal
-- @w_raise_transfer varchar
-- @w_refund varchar
-- @w_ybd datetime
-- @w_pno int
-- @w_request_no varchar
-- @w_mct_jrnl_no varchar
-- @w_message varchar OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", NULL AS "@w_message";
SELECT 'Matter ' || @w_cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cma_matter);
SELECT 'A bill number is required.' AS "@w_message" WHERE ifnull(@w_ref_no, '') = '';
SELECT 'Bill number ' || @w_ref_no || ' is already used.' AS "@w_message"
WHERE @w_message IS NULL AND EXISTS (SELECT 1 FROM OpenItem WHERE moi_ref_no = @w_ref_no);
SELECT ifnull(sum(CASE WHEN mc_tr_type <> 'D' THEN mc_amount END), 0) AS "@fees", ifnull(sum(CASE WHEN mc_tr_type = 'D' THEN mc_amount END), 0) AS "@disb",
  ifnull(sum(mc_gst_billed), 0) AS "@gst"
FROM Cost_History
WHERE mc_matter = @w_cma_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'AD'
  AND mc_date <= CASE WHEN mc_tr_type = 'D' THEN @w_bill_dated ELSE @w_bill_datef END
  AND (ifnull(@w_bill_opt, '') NOT IN ('F', 'D') OR (@w_bill_opt = 'D') = (mc_tr_type = 'D'));
SELECT 'There is nothing to bill on matter ' || @w_cma_matter || '.' AS "@w_message" WHERE @w_message IS NULL AND @fees = 0 AND @disb = 0;
UPDATE Cost_History SET mc_bill_flag = 'B', mc_binv = @w_ref_no, mc_act_date = @now, mc_act_user = @w_login_user
WHERE @w_message IS NULL AND mc_matter = @w_cma_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'AD'
  AND mc_date <= CASE WHEN mc_tr_type = 'D' THEN @w_bill_dated ELSE @w_bill_datef END
  AND (ifnull(@w_bill_opt, '') NOT IN ('F', 'D') OR (@w_bill_opt = 'D') = (mc_tr_type = 'D'));
INSERT INTO OpenItem (moi_act_date, moi_act_user, moi_amounts_1, moi_amounts_2, moi_amounts_3, moi_balance, moi_billing_entity, moi_credits_1,
  moi_credits_2, moi_credits_3, moi_date, moi_deb_ac, moi_gst_amount, moi_gst_credit, moi_matter, moi_notice_amount, moi_notice_no,
  moi_payment_remarks, moi_ref_no, moi_status, moi_total_credits, moi_total_debits, moi_trf_matter)
SELECT @now, @w_login_user, @fees, @disb, 0, @fees + @disb + @gst, coalesce(nullif(@w_bill_entity, ''), cma_client), 0, 0, 0,
  @w_date_on_bill, '', @gst, 0, @w_cma_matter, 0, 0, '', @w_ref_no, '', 0, @fees + @disb + @gst, 0
FROM Matter WHERE cma_matter = @w_cma_matter AND @w_message IS NULL;
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_bill_seq, mb_billing_entity, mb_date, mb_jrnl_no, mb_matter,
  mb_nar, mb_pno, mb_ref_no, mb_sys, mb_tr_type, mb_ybd)
SELECT @now, @w_login_user, moi_total_debits, @w_ref_no, (SELECT count(*) FROM OpenItem WHERE moi_matter = @w_cma_matter), moi_billing_entity,
  @w_date_on_bill, @w_mct_jrnl_no, @w_cma_matter, @w_fee_nar, @w_pno, @w_ref_no, 'CM', 'B', @w_ybd
FROM OpenItem WHERE moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no AND @w_message IS NULL;
SELECT min(ifnull(@w_trust_cr, 0), -(SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @w_cma_matter),
  (SELECT moi_balance FROM OpenItem WHERE moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no)) AS "@tt"
WHERE @w_message IS NULL AND @w_raise_transfer = 'Y';
SELECT 0 AS "@tt" WHERE @w_message IS NOT NULL OR ifnull(@w_raise_transfer, '') <> 'Y';
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_gst, mt_matter, mt_nar, mt_ref_no, mt_sys, mt_tr_type)
SELECT @now, @w_login_user, @tt, cma_trt_bank, @w_date_on_bill, '', 0, @w_cma_matter, 'Transfer to bill ' || @w_ref_no, @w_ref_no, 'CM', 'TT'
FROM Matter WHERE cma_matter = @w_cma_matter AND @tt > 0;
UPDATE Bank SET bk_cash_balance = bk_cash_balance - @tt, bk_accrual_balance = bk_accrual_balance - @tt
WHERE @tt > 0 AND bk_bank = (SELECT cma_trt_bank FROM Matter WHERE cma_matter = @w_cma_matter);
UPDATE OpenItem SET moi_balance = moi_balance - @tt, moi_total_credits = moi_total_credits + @tt, moi_cr_date = @now
WHERE @tt > 0 AND moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no;
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_date, mb_matter, mb_nar, mb_ref_no, mb_sys, mb_tr_type)
SELECT @now, @w_login_user, -@tt, @w_ref_no, @w_date_on_bill, @w_cma_matter, 'Transfer from trust', @w_ref_no, 'CM', 'TT' WHERE @tt > 0;
DELETE FROM DraftBill WHERE mdb_matter_no = @w_cma_matter AND @w_message IS NULL;

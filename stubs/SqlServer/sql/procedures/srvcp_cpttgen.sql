-- Stand-in for the database procedure: transfers p_trust_cr from a matter's trust money to pay its bill p_ref_no: a
-- withdrawal in the matter's trust ledger (type 'TT', from its trust bank, whose balances go down) and a credit on the
-- bill. More than the matter holds or than the bill owes is only warned about (p_warning, nothing posted) unless
-- p_skipWarnings.
-- @p_login_user varchar
-- @p_cma_matter int
-- @p_ref_no varchar
-- @p_trust_cr decimal OUTPUT
-- @p_narrative varchar
-- @p_interest decimal
-- @p_fees decimal
-- @p_disbursements decimal
-- @p_gst decimal
-- @p_skipWarnings bit = 0
-- @p_warning varchar OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", '' AS "@p_warning", 0 AS "@go",
  -(SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @p_cma_matter) AS "@held";
SELECT 'Bill ' || ifnull(@p_ref_no, '') || ' of matter ' || @p_cma_matter || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @p_cma_matter AND moi_ref_no = @p_ref_no);
SELECT 'The transfer of ' || @p_trust_cr || ' is more than the ' || moi_balance || ' owing on bill ' || moi_ref_no || '.' AS "@p_warning"
FROM OpenItem WHERE moi_matter = @p_cma_matter AND moi_ref_no = @p_ref_no AND @p_trust_cr > moi_balance;
SELECT 'The transfer of ' || @p_trust_cr || ' is more than the ' || @held || ' held in trust for matter ' || @p_cma_matter || '.' AS "@p_warning"
WHERE @p_trust_cr > @held;
SELECT 1 AS "@go" WHERE @p_warning = '' OR @p_skipWarnings;
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_gst, mt_matter, mt_nar, mt_ref_no, mt_sys, mt_tr_type)
SELECT @now, @p_login_user, @p_trust_cr, m.cma_trt_bank, date('now', 'localtime') || ' 00:00:00.000', '', @p_gst, @p_cma_matter, @p_narrative,
  @p_ref_no, 'CM', 'TT'
FROM Matter m WHERE m.cma_matter = @p_cma_matter AND @go = 1;
UPDATE Bank SET bk_cash_balance = bk_cash_balance - @p_trust_cr, bk_accrual_balance = bk_accrual_balance - @p_trust_cr
WHERE @go = 1 AND bk_bank = (SELECT cma_trt_bank FROM Matter WHERE cma_matter = @p_cma_matter);
UPDATE OpenItem SET moi_balance = moi_balance - @p_trust_cr, moi_total_credits = ifnull(moi_total_credits, 0) + @p_trust_cr,
  moi_cr_date = @now, moi_act_date = @now, moi_act_user = @p_login_user
WHERE @go = 1 AND moi_matter = @p_cma_matter AND moi_ref_no = @p_ref_no;
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_date, mb_matter, mb_nar, mb_ref_no, mb_sys, mb_tr_type)
SELECT @now, @p_login_user, -@p_trust_cr, @p_ref_no, date('now', 'localtime') || ' 00:00:00.000', @p_cma_matter, @p_narrative, @p_ref_no, 'CM', 'TT'
WHERE @go = 1;

-- Stand-in for the database procedure: brings a matter's opening balances forward (type BF, narrative "Balance
-- brought forward"): unbilled fees (a cost of type T) and disbursements (D) with their GST, a bill owing BF<matter>
-- for the debtors (fees, disbursements, GST) with its debtors ledger entry, and a trust receipt of w_tr_bal - each
-- only when not 0, on its own date. Error 50000 when the matter does not exist.
-- @w_ybd datetime
-- @w_pno int
-- @w_login_user varchar
-- @w_old_matter varchar
-- @w_cma_matter int
-- @w_wip_date datetime
-- @w_wip_ex decimal
-- @w_wip_gst decimal
-- @w_dis_date datetime
-- @w_dis_ex decimal
-- @w_dis_gst decimal
-- @w_deb_date datetime
-- @w_deb_fees decimal
-- @w_deb_gst decimal
-- @w_deb_dis decimal
-- @w_tr_date datetime
-- @w_tr_bal decimal
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", 'Balance brought forward' AS "@nar", 'BF' || @w_cma_matter AS "@ref";
SELECT 'Matter ' || @w_cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cma_matter);
INSERT INTO Cost_History (mc_act_date, mc_act_user, mc_amount, mc_act_cost, mc_work_value, mc_bill_flag, mc_date, mc_exp_type, mc_matter, mc_nar, mc_pno,
  mc_ppl, mc_tr_type, mc_units, mc_ybd, mc_gst_billed)
SELECT @now, @w_login_user, @w_wip_ex, 0, 0, '', @w_wip_date, 'BF', @w_cma_matter, @nar, @w_pno, @w_login_user, 'T', 0, @w_ybd, @w_wip_gst WHERE ifnull(@w_wip_ex, 0) <> 0
UNION ALL
SELECT @now, @w_login_user, @w_dis_ex, 0, 0, '', @w_dis_date, 'BF', @w_cma_matter, @nar, @w_pno, @w_login_user, 'D', 0, @w_ybd, @w_dis_gst WHERE ifnull(@w_dis_ex, 0) <> 0;
INSERT INTO OpenItem (moi_act_date, moi_act_user, moi_amounts_1, moi_amounts_2, moi_amounts_3, moi_balance, moi_billing_entity, moi_credits_1,
  moi_credits_2, moi_credits_3, moi_date, moi_deb_ac, moi_gst_amount, moi_gst_credit, moi_matter, moi_notice_amount, moi_notice_no,
  moi_payment_remarks, moi_ref_no, moi_status, moi_total_credits, moi_total_debits, moi_trf_matter)
SELECT @now, @w_login_user, @w_deb_fees, @w_deb_dis, 0, @w_deb_fees + @w_deb_dis + @w_deb_gst, cma_client, 0, 0, 0, @w_deb_date, '', @w_deb_gst, 0,
  @w_cma_matter, 0, 0, '', @ref, '', 0, @w_deb_fees + @w_deb_dis + @w_deb_gst, 0
FROM Matter WHERE cma_matter = @w_cma_matter AND ifnull(@w_deb_fees, 0) + ifnull(@w_deb_dis, 0) + ifnull(@w_deb_gst, 0) <> 0;
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_billing_entity, mb_date, mb_matter, mb_nar, mb_pno, mb_ref_no, mb_sys,
  mb_tr_type, mb_ybd)
SELECT @now, @w_login_user, moi_total_debits, @ref, moi_billing_entity, @w_deb_date, @w_cma_matter, @nar, @w_pno, @ref, 'CM', 'BF', @w_ybd
FROM OpenItem WHERE moi_matter = @w_cma_matter AND moi_ref_no = @ref AND ifnull(@w_deb_fees, 0) + ifnull(@w_deb_dis, 0) + ifnull(@w_deb_gst, 0) <> 0;
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_matter, mt_nar, mt_pno, mt_ref_no, mt_sys, mt_tr_type, mt_ybd)
SELECT @now, @w_login_user, -@w_tr_bal, cma_trt_bank, @w_tr_date, '', @w_cma_matter, @nar, @w_pno, @ref, 'CM', 'BF', @w_ybd
FROM Matter WHERE cma_matter = @w_cma_matter AND ifnull(@w_tr_bal, 0) <> 0;

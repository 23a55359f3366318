-- Stand-in for the database procedure: adjusts an author's unbilled fees (cost types other than D and AD) on a
-- matter before billing up to w_bill_datef: w_wo_or is written off (a negative fee dated on the bill date),
-- w_defer is carried past the bill (off on the bill date, back the day after), and a non-zero w_bill_or makes
-- the author's fees to bill that amount (the difference as one more fee). Error 50000 when the matter does not
-- exist.
-- @w_cma_matter int
-- @w_bill_datef datetime
-- @w_wppl varchar
-- @w_wo_or decimal
-- @w_bill_or decimal
-- @w_defer decimal
-- @w_nar varchar
-- @w_mc_jrnl_no varchar
-- @w_ybd datetime
-- @w_pno int
-- @w_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @w_cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cma_matter);
INSERT INTO Cost_History (mc_act_date, mc_act_user, mc_amount, mc_act_cost, mc_work_value, mc_bill_flag, mc_date, mc_exp_type, mc_jrnl_no, mc_matter,
  mc_nar, mc_pno, mc_ppl, mc_remarks, mc_tr_type, mc_units, mc_ybd, mc_gst_billed)
SELECT @now, @w_login_user, -@w_wo_or, 0, 0, '', @w_bill_datef, '', @w_mc_jrnl_no, @w_cma_matter, @w_nar, @w_pno, @w_wppl, 'Written off', 'T', 0, @w_ybd, 0
WHERE ifnull(@w_wo_or, 0) <> 0
UNION ALL
SELECT @now, @w_login_user, -@w_defer, 0, 0, '', @w_bill_datef, '', @w_mc_jrnl_no, @w_cma_matter, @w_nar, @w_pno, @w_wppl, 'Deferred', 'T', 0, @w_ybd, 0
WHERE ifnull(@w_defer, 0) <> 0
UNION ALL
SELECT @now, @w_login_user, @w_defer, 0, 0, '', strftime('%Y-%m-%d %H:%M:%S.000', @w_bill_datef, '+1 day'), '', @w_mc_jrnl_no, @w_cma_matter, @w_nar, @w_pno, @w_wppl, 'Deferred', 'T', 0, @w_ybd, 0
WHERE ifnull(@w_defer, 0) <> 0;
INSERT INTO Cost_History (mc_act_date, mc_act_user, mc_amount, mc_act_cost, mc_work_value, mc_bill_flag, mc_date, mc_exp_type, mc_jrnl_no, mc_matter,
  mc_nar, mc_pno, mc_ppl, mc_remarks, mc_tr_type, mc_units, mc_ybd, mc_gst_billed)
SELECT @now, @w_login_user, @w_bill_or - fees, 0, 0, '', @w_bill_datef, '', @w_mc_jrnl_no, @w_cma_matter, @w_nar, @w_pno, @w_wppl, 'Bill override', 'T', 0,
  @w_ybd, 0
FROM (SELECT ifnull(sum(mc_amount), 0) AS fees FROM Cost_History
      WHERE mc_matter = @w_cma_matter AND mc_ppl = @w_wppl AND mc_tr_type NOT IN ('D', 'AD') AND ifnull(mc_bill_flag, '') = '' AND mc_date <= @w_bill_datef)
WHERE ifnull(@w_bill_or, 0) <> 0 AND @w_bill_or <> fees;

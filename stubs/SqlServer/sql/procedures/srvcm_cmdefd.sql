-- Stand-in for the database procedure: adjusts a matter's unbilled disbursements (D) of one code before billing
-- up to p_bill_dated: p_wo and p_wo_exempt are written off (a negative disbursement on the bill date), p_defer is
-- carried past the bill (off on the bill date, back the day after), and an override sets what the code bills:
-- p_bill_or_exc (p_bill_or_exc_set 'Y') before GST, else p_bill_or_inc (p_bill_or_inc_set 'Y') with its GST.
-- p_total_gst returns the GST of all the matter's disbursements the bill takes. Error 50000 when the matter does
-- not exist.
-- @p_matter int
-- @p_bill_dated datetime
-- @p_dcode varchar
-- @p_wo decimal
-- @p_wo_exempt decimal
-- @p_defer decimal
-- @p_bill_or_inc decimal
-- @p_bill_or_inc_set varchar
-- @p_bill_or_exc decimal
-- @p_bill_or_exc_set varchar
-- @p_nard varchar
-- @p_narw varchar
-- @p_mc_jrnl_no varchar
-- @p_ybd datetime
-- @p_pno int
-- @p_login_user varchar
-- @p_total_gst decimal OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", ifnull(@p_wo, 0) + ifnull(@p_wo_exempt, 0) AS "@wo";
SELECT 'Matter ' || @p_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_matter);
INSERT INTO Cost_History (mc_act_date, mc_act_user, mc_amount, mc_act_cost, mc_work_value, mc_bill_flag, mc_date, mc_exp_type, mc_jrnl_no, mc_matter,
  mc_nar, mc_pno, mc_ppl, mc_remarks, mc_tr_type, mc_units, mc_ybd, mc_gst_billed)
SELECT @now, @p_login_user, -@wo, 0, 0, '', @p_bill_dated, @p_dcode, @p_mc_jrnl_no, @p_matter, @p_narw, @p_pno, @p_login_user, 'Written off', 'D', 0, @p_ybd, 0
WHERE @wo <> 0
UNION ALL
SELECT @now, @p_login_user, -@p_defer, 0, 0, '', @p_bill_dated, @p_dcode, @p_mc_jrnl_no, @p_matter, @p_nard, @p_pno, @p_login_user, 'Deferred', 'D', 0, @p_ybd, 0
WHERE ifnull(@p_defer, 0) <> 0
UNION ALL
SELECT @now, @p_login_user, @p_defer, 0, 0, '', strftime('%Y-%m-%d %H:%M:%S.000', @p_bill_dated, '+1 day'), @p_dcode, @p_mc_jrnl_no, @p_matter, @p_nard,
  @p_pno, @p_login_user, 'Deferred', 'D', 0, @p_ybd, 0
WHERE ifnull(@p_defer, 0) <> 0;
INSERT INTO Cost_History (mc_act_date, mc_act_user, mc_amount, mc_act_cost, mc_work_value, mc_bill_flag, mc_date, mc_exp_type, mc_jrnl_no, mc_matter,
  mc_nar, mc_pno, mc_ppl, mc_remarks, mc_tr_type, mc_units, mc_ybd, mc_gst_billed)
SELECT @now, @p_login_user, CASE WHEN @p_bill_or_exc_set = 'Y' THEN @p_bill_or_exc ELSE @p_bill_or_inc - gst END - amt, 0, 0, '', @p_bill_dated, @p_dcode,
  @p_mc_jrnl_no, @p_matter, @p_narw, @p_pno, @p_login_user, 'Bill override', 'D', 0, @p_ybd, 0
FROM (SELECT ifnull(sum(mc_amount), 0) AS amt, ifnull(sum(mc_gst_billed), 0) AS gst FROM Cost_History
      WHERE mc_matter = @p_matter AND mc_exp_type = @p_dcode AND mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '' AND mc_date <= @p_bill_dated)
WHERE (@p_bill_or_exc_set = 'Y' OR @p_bill_or_inc_set = 'Y') AND CASE WHEN @p_bill_or_exc_set = 'Y' THEN @p_bill_or_exc ELSE @p_bill_or_inc - gst END <> amt;
SELECT ifnull(sum(mc_gst_billed), 0) AS "@p_total_gst" FROM Cost_History
WHERE mc_matter = @p_matter AND mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '' AND mc_date <= @p_bill_dated;

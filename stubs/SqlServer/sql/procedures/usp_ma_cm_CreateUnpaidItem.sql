-- Stand-in for the database procedure: makes the open item of a bill of the matter from its debtors ledger entries
-- (debits, credits and balance); p_message says why nothing was made when the bill has an open item already or no
-- entries. Error 50000 when the matter does not exist.
-- @p_moi_matter int
-- @p_moi_ref_no varchar
-- @p_moi_date datetime
-- @p_user_id varchar
-- @p_message varchar OUTPUT
SELECT '' AS "@p_message";
SELECT 'Matter ' || @p_moi_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_moi_matter);
SELECT 'Bill ' || ifnull(@p_moi_ref_no, '') || ' has no entries in the debtors ledger of matter ' || @p_moi_matter || '.' AS "@p_message"
WHERE NOT EXISTS (SELECT 1 FROM Bill_History WHERE mb_matter = @p_moi_matter AND mb_apply_inv = @p_moi_ref_no);
SELECT 'Bill ' || @p_moi_ref_no || ' is already an unpaid item.' AS "@p_message"
WHERE EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @p_moi_matter AND moi_ref_no = @p_moi_ref_no);
INSERT INTO OpenItem (moi_act_date, moi_act_user, moi_amounts_1, moi_amounts_2, moi_amounts_3, moi_balance, moi_billing_entity, moi_credits_1,
  moi_credits_2, moi_credits_3, moi_date, moi_deb_ac, moi_gst_amount, moi_gst_credit, moi_matter, moi_notice_amount, moi_notice_no,
  moi_payment_remarks, moi_ref_no, moi_status, moi_total_credits, moi_total_debits, moi_trf_matter)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_user_id, sum(max(mb_amount, 0)), 0, 0, sum(mb_amount), max(mb_billing_entity), -sum(min(mb_amount, 0)), 0, 0, @p_moi_date, '', 0, 0,
  @p_moi_matter, 0, 0, '', @p_moi_ref_no, '', -sum(min(mb_amount, 0)), sum(max(mb_amount, 0)), 0
FROM Bill_History WHERE mb_matter = @p_moi_matter AND mb_apply_inv = @p_moi_ref_no AND @p_message = ''
GROUP BY mb_apply_inv;

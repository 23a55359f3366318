-- Stand-in for the database procedure: raises an advance bill of w_amount (fees) on a matter, owed by its client:
-- an open item numbered A<matter>-<n> (n counts the matter's advance bills) and its entry in the debtors ledger
-- (type BA). Error 50000 when the matter does not exist or the amount is not above 0.
-- @w_matter int
-- @w_amount decimal
-- @w_nar varchar
-- @w_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", 'A' || @w_matter || '-' || ((SELECT count(*) FROM OpenItem WHERE moi_matter = @w_matter AND moi_ref_no LIKE 'A' || @w_matter || '-%') + 1) AS "@ref";
SELECT 'Matter ' || @w_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_matter);
SELECT 'An advance bill needs an amount above 0.' AS "@error" WHERE ifnull(@w_amount, 0) <= 0;
INSERT INTO OpenItem (moi_act_date, moi_act_user, moi_amounts_1, moi_amounts_2, moi_amounts_3, moi_balance, moi_billing_entity, moi_credits_1,
  moi_credits_2, moi_credits_3, moi_date, moi_deb_ac, moi_gst_amount, moi_gst_credit, moi_matter, moi_notice_amount, moi_notice_no,
  moi_payment_remarks, moi_ref_no, moi_status, moi_total_credits, moi_total_debits, moi_trf_matter)
SELECT @now, @w_login_user, @w_amount, 0, 0, @w_amount, cma_client, 0, 0, 0, date('now', 'localtime') || ' 00:00:00.000', '', 0, 0, @w_matter,
  0, 0, '', @ref, '', 0, @w_amount, 0
FROM Matter WHERE cma_matter = @w_matter;
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_billing_entity, mb_date, mb_matter, mb_nar, mb_ref_no, mb_sys, mb_tr_type)
SELECT @now, @w_login_user, @w_amount, @ref, moi_billing_entity, moi_date, @w_matter, @w_nar, @ref, 'CM', 'BA'
FROM OpenItem WHERE moi_matter = @w_matter AND moi_ref_no = @ref;

-- Stand-in for the database procedure: adds the surcharge w_surcharge (GST inclusive) for paying bill w_ref_no of
-- matter w_matter of w_payment by credit card w_credit_card: an entry (type SC) in the matter's debtors ledger
-- against the bill, which now owes it too; returns in w_gst_paid the GST in the surcharge, at the rate of parameter
-- 00/GST (Par_Num3 per cent). Error 50000 for a bill the matter does not have or a surcharge not above 0.
-- @w_login_user varchar
-- @w_matter int
-- @w_ref_no varchar
-- @w_credit_card varchar
-- @w_surcharge decimal
-- @w_payment decimal
-- @w_gst_paid decimal OUTPUT
SELECT 'Bill ' || ifnull(@w_ref_no, '') || ' of matter ' || @w_matter || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @w_matter AND moi_ref_no = @w_ref_no);
SELECT 'A surcharge needs an amount above 0.' AS "@error" WHERE ifnull(@w_surcharge, 0) <= 0;
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now",
  round(@w_surcharge * ifnull((SELECT Par_Num3 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'GST'), 0)
    / (100.0 + ifnull((SELECT Par_Num3 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'GST'), 0)), 2) AS "@w_gst_paid";
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_billing_entity, mb_date, mb_matter, mb_nar, mb_ref_no, mb_sys, mb_tr_type)
SELECT @now, @w_login_user, @w_surcharge, moi_ref_no, moi_billing_entity, date('now', 'localtime') || ' 00:00:00.000', @w_matter,
  ifnull(@w_credit_card, '') || ' card surcharge on payment of ' || printf('%.2f', ifnull(@w_payment, 0)), moi_ref_no, 'CM', 'SC'
FROM OpenItem WHERE moi_matter = @w_matter AND moi_ref_no = @w_ref_no;
UPDATE OpenItem SET moi_balance = moi_balance + @w_surcharge, moi_total_debits = moi_total_debits + @w_surcharge,
  moi_gst_amount = ifnull(moi_gst_amount, 0) + @w_gst_paid, moi_act_date = @now, moi_act_user = @w_login_user
WHERE moi_matter = @w_matter AND moi_ref_no = @w_ref_no;

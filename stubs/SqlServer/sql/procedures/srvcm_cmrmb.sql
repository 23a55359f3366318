-- Stand-in for the database procedure: reverses a matter's bill that nothing has been paid off: a reversing entry in
-- the debtors ledger takes its balance to 0 (status 'R'), and the costs it billed are unbilled again.
-- @w_login_user varchar
-- @w_cma_matter int
-- @w_ref_no varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bill ' || ifnull(@w_ref_no, '') || ' of matter ' || @w_cma_matter || ' does not exist or has been reversed.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no AND ifnull(moi_status, '') <> 'R');
SELECT 'Bill ' || moi_ref_no || ' has payments and cannot be reversed.' AS "@error" FROM OpenItem
WHERE moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no AND ifnull(moi_total_credits, 0) <> 0;
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_billing_entity, mb_date, mb_matter, mb_nar, mb_ref_no, mb_sys, mb_tr_type)
SELECT @now, @w_login_user, -moi_balance, moi_ref_no, moi_billing_entity, date('now', 'localtime') || ' 00:00:00.000', moi_matter,
  'Reversal of bill ' || moi_ref_no, moi_ref_no, 'CM', 'BR'
FROM OpenItem WHERE moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no;
UPDATE OpenItem SET moi_balance = 0, moi_status = 'R', moi_status_date = @now, moi_act_date = @now, moi_act_user = @w_login_user
WHERE moi_matter = @w_cma_matter AND moi_ref_no = @w_ref_no;
UPDATE Cost_History SET mc_binv = '', mc_bill_flag = '', mc_act_date = @now, mc_act_user = @w_login_user
WHERE mc_matter = @w_cma_matter AND mc_binv = @w_ref_no;

-- Stand-in for the database procedure: reduces an anticipated disbursement (w_reduce_ad, a matter cost of type 'AD')
-- by w_reduce_amt; it cannot be reduced by more than is outstanding.
-- @w_login_user varchar
-- @w_ybd datetime
-- @w_pno int
-- @w_audit_no int
-- @w_reduce_ad int
-- @w_reduce_amt decimal
SELECT 'Anticipated disbursement ' || @w_reduce_ad || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Cost_History WHERE mc_ID = @w_reduce_ad AND mc_tr_type = 'AD');
SELECT 'The reduction is more than the ' || (mc_amount - ifnull(mc_reduce_amt, 0)) || ' outstanding.' AS "@error"
FROM Cost_History WHERE mc_ID = @w_reduce_ad AND @w_reduce_amt > mc_amount - ifnull(mc_reduce_amt, 0);
UPDATE Cost_History SET mc_reduce_amt = ifnull(mc_reduce_amt, 0) + @w_reduce_amt, mc_act_user = @w_login_user,
  mc_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE mc_ID = @w_reduce_ad;

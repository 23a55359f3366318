-- Stand-in for the database procedure: moves the matter costs of a voucher that was reissued to the new voucher.
-- @p_from_mc_bank_no varchar
-- @p_from_mc_voucher int
-- @p_to_mc_bank_no varchar
-- @p_to_mc_voucher int
-- @p_act_user varchar
UPDATE Cost_History SET mc_bank_no = @p_to_mc_bank_no, mc_voucher = @p_to_mc_voucher, mc_act_user = @p_act_user,
  mc_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE mc_bank_no = @p_from_mc_bank_no AND mc_voucher = @p_from_mc_voucher;

-- Stand-in for the database procedure: a matter's financial summary, one row: unbilled fees (cost types other
-- than D and AD) and disbursements (D), billed fees and disbursements, the unpaid balance of its invoices, the
-- trust money it holds.
-- @p_cma_matter int
SELECT @p_cma_matter AS cma_matter,
  ifnull(sum(CASE WHEN mc_tr_type NOT IN ('D', 'AD') AND ifnull(mc_bill_flag, '') = '' THEN mc_amount END), 0) AS unbilled_fees,
  ifnull(sum(CASE WHEN mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '' THEN mc_amount END), 0) AS unbilled_disbursements,
  ifnull(sum(CASE WHEN mc_tr_type NOT IN ('D', 'AD') AND mc_bill_flag = 'B' THEN mc_amount END), 0) AS billed_fees,
  ifnull(sum(CASE WHEN mc_tr_type = 'D' AND mc_bill_flag = 'B' THEN mc_amount END), 0) AS billed_disbursements,
  (SELECT ifnull(sum(moi_balance), 0) FROM OpenItem WHERE moi_matter = @p_cma_matter) AS debtors_balance,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @p_cma_matter) AS trust_balance
FROM Cost_History WHERE mc_matter = @p_cma_matter;

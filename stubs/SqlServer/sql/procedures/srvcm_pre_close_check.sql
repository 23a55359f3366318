-- Stand-in for the database procedure: what stands in the way of closing a matter, one row: its unbilled fees
-- (cost types other than D and AD) and disbursements (D), the unpaid balance of its invoices, the trust money it
-- holds and its open bring-ups.
-- @w_cma_matter int
SELECT @w_cma_matter AS cma_matter,
  (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = @w_cma_matter AND mc_tr_type NOT IN ('D', 'AD') AND ifnull(mc_bill_flag, '') = '') AS unbilled_fees,
  (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = @w_cma_matter AND mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '') AS unbilled_disbursements,
  (SELECT ifnull(sum(moi_balance), 0) FROM OpenItem WHERE moi_matter = @w_cma_matter) AS debtors_balance,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @w_cma_matter) AS trust_balance,
  (SELECT count(*) FROM To_Do_List WHERE tdl_ref_ind = 'M' AND tdl_ref_no = CAST(@w_cma_matter AS text)) AS open_bringups;

-- Stand-in for the database procedure: the totals of a bill of the matter (the costs usp_ma_mc_GetMatterCostsToBill
-- selects): fees, disbursements, their GST and the total, with the trust money the matter holds.
-- @p_matter int
-- @p_bill_datef datetime
-- @p_bill_dated datetime
-- @p_bill_opt varchar
-- @p_final varchar
SELECT @p_matter AS cma_matter,
  ifnull(sum(CASE WHEN mc_tr_type <> 'D' THEN mc_amount END), 0) AS fees,
  ifnull(sum(CASE WHEN mc_tr_type = 'D' THEN mc_amount END), 0) AS disbursements,
  ifnull(sum(mc_gst_billed), 0) AS gst,
  ifnull(sum(mc_amount), 0) + ifnull(sum(mc_gst_billed), 0) AS total,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @p_matter) AS trust_balance
FROM Cost_History
WHERE mc_matter = @p_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'AD'
  AND mc_date <= CASE WHEN mc_tr_type = 'D' THEN @p_bill_dated ELSE @p_bill_datef END
  AND (ifnull(@p_bill_opt, '') NOT IN ('F', 'D') OR (@p_bill_opt = 'D') = (mc_tr_type = 'D'));

-- Stand-in for the database procedure: the review of a matter's bill, two result sets: the unbilled costs it
-- would take (fees, cost types other than D and AD, up to p_datef; disbursements, D, up to p_dated; p_tr_type 'F'
-- fees only, 'D' disbursements only, else both), then their totals (fees, disbursements, GST, trust money held).
-- @p_cma_matter int
-- @p_datef datetime
-- @p_dated datetime
-- @p_tr_type varchar
-- @p_final varchar
SELECT c.*, r.re_descript AS wt_author_name FROM Cost_History c LEFT JOIN Resources r ON r.re_res_no = c.mc_ppl
WHERE c.mc_matter = @p_cma_matter AND ifnull(c.mc_bill_flag, '') = '' AND c.mc_tr_type <> 'AD'
  AND c.mc_date <= CASE WHEN c.mc_tr_type = 'D' THEN @p_dated ELSE @p_datef END
  AND (ifnull(@p_tr_type, '') NOT IN ('F', 'D') OR (@p_tr_type = 'D') = (c.mc_tr_type = 'D'))
ORDER BY c.mc_tr_type = 'D', c.mc_date, c.mc_ID;
SELECT @p_cma_matter AS cma_matter,
  ifnull(sum(CASE WHEN mc_tr_type <> 'D' THEN mc_amount END), 0) AS fees,
  ifnull(sum(CASE WHEN mc_tr_type = 'D' THEN mc_amount END), 0) AS disbursements,
  ifnull(sum(mc_gst_billed), 0) AS gst,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @p_cma_matter) AS trust_balance
FROM Cost_History
WHERE mc_matter = @p_cma_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'AD'
  AND mc_date <= CASE WHEN mc_tr_type = 'D' THEN @p_dated ELSE @p_datef END
  AND (ifnull(@p_tr_type, '') NOT IN ('F', 'D') OR (@p_tr_type = 'D') = (mc_tr_type = 'D'));

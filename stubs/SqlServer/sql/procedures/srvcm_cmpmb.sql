-- Stand-in for the database procedure: the data to print a matter's bill (FormsDataSet.FormData), one row a cost it
-- takes (as srvcm_cmpmb2 selects them; transferred costs left out with w_hide_transferred_costs 'Y', costs of one
-- type and code summed into one row with w_summarise_act_codes 'T'), each with the bill's heading: number, date,
-- debtor and its name, matter, narrative, trust credit.
-- @w_cma_matter int
-- @w_bill_entity varchar
-- @w_ref_no varchar
-- @w_print varchar
-- @w_bill_datef datetime
-- @w_bill_dated datetime
-- @w_bill_opt varchar
-- @w_fee_nar varchar
-- @w_bill_type varchar
-- @w_date_on_bill datetime
-- @w_trust_cr decimal
-- @w_raise_transfer varchar
-- @w_refund varchar
-- @w_request_no varchar
-- @w_fee_nar_rtf varbinary
-- @w_hide_transferred_costs varchar
-- @w_summarise_act_codes varchar
-- @w_hide_reversed_costs varchar
SELECT @w_ref_no AS bill_no, @w_date_on_bill AS bill_date, coalesce(nullif(@w_bill_entity, ''), m.cma_client) AS debtor, c.cm_name AS debtor_name,
  m.cma_matter, m.cma_desc, @w_fee_nar AS narrative, @w_trust_cr AS trust_cr,
  CASE WHEN h.mc_tr_type = 'D' THEN 'D' ELSE 'F' END AS line_type, h.mc_exp_type, CASE WHEN @w_summarise_act_codes = 'T' THEN NULL ELSE h.mc_date END AS mc_date,
  CASE WHEN @w_summarise_act_codes = 'T' THEN NULL ELSE h.mc_nar END AS mc_nar, sum(h.mc_units) AS mc_units, sum(h.mc_amount) AS mc_amount,
  sum(ifnull(h.mc_gst_billed, 0)) AS mc_gst
FROM Matter m
JOIN Cost_History h ON h.mc_matter = m.cma_matter AND ifnull(h.mc_bill_flag, '') = '' AND h.mc_tr_type <> 'AD'
  AND h.mc_date <= CASE WHEN h.mc_tr_type = 'D' THEN @w_bill_dated ELSE @w_bill_datef END
  AND (ifnull(@w_bill_opt, '') NOT IN ('F', 'D') OR (@w_bill_opt = 'D') = (h.mc_tr_type = 'D'))
  AND (@w_hide_transferred_costs <> 'Y' OR ifnull(h.mc_trf_matter, 0) = 0)
LEFT JOIN Client c ON c.cm_client_no = coalesce(nullif(@w_bill_entity, ''), m.cma_client)
WHERE m.cma_matter = @w_cma_matter
GROUP BY line_type, h.mc_exp_type, CASE WHEN @w_summarise_act_codes = 'T' THEN 0 ELSE h.mc_ID END
ORDER BY line_type DESC, min(h.mc_date), min(h.mc_ID);

-- Stand-in for the database procedure: the costs a bill of the matter would take - its unbilled fees (cost types
-- other than D and AD) dated up to p_bill_datef and disbursements (D) up to p_bill_dated; p_bill_opt 'F' fees
-- only, 'D' disbursements only, else both.
-- @p_matter int
-- @p_bill_datef datetime
-- @p_bill_dated datetime
-- @p_bill_opt varchar
-- @p_final varchar
SELECT * FROM Cost_History
WHERE mc_matter = @p_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'AD'
  AND mc_date <= CASE WHEN mc_tr_type = 'D' THEN @p_bill_dated ELSE @p_bill_datef END
  AND (ifnull(@p_bill_opt, '') NOT IN ('F', 'D') OR (@p_bill_opt = 'D') = (mc_tr_type = 'D'))
ORDER BY mc_tr_type = 'D', mc_date, mc_ID;

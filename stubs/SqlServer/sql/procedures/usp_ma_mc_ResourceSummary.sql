-- Stand-in for the database procedure: the time summary of author p_userid up to p_datet: one row per matter on
-- which they recorded time (Cost_History type T dated up to that day), with its description, the units and value of
-- that time and the part not yet billed or written off (bill flag empty).
-- @p_userid varchar
-- @p_datet datetime
SELECT h.mc_matter, m.cma_desc, sum(ifnull(h.mc_units, 0)) AS units, sum(ifnull(h.mc_amount, 0)) AS amount,
  sum(CASE WHEN ifnull(h.mc_bill_flag, '') = '' THEN ifnull(h.mc_units, 0) ELSE 0 END) AS unbilled_units,
  sum(CASE WHEN ifnull(h.mc_bill_flag, '') = '' THEN ifnull(h.mc_amount, 0) ELSE 0 END) AS unbilled_amount
FROM Cost_History h LEFT JOIN Matter m ON m.cma_matter = h.mc_matter
WHERE h.mc_ppl = @p_userid AND h.mc_tr_type = 'T' AND date(h.mc_date) <= date(@p_datet)
GROUP BY h.mc_matter, m.cma_desc ORDER BY h.mc_matter;

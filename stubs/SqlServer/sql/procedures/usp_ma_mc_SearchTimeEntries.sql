-- Stand-in for the database procedure: the time recorded by person p_mc_ppl (the matter cost entries with units) from
-- p_dateFrom to p_dateTo, by date, with the matter's description (CostHistorySearchDataSet.VCost_History6), from
-- which a timesheet is filled.
-- @p_mc_ppl varchar
-- @p_dateFrom datetime
-- @p_dateTo datetime
SELECT c.mc_ID, c.mc_date, c.mc_matter, m.cma_desc, c.mc_ppl, c.mc_units, c.mc_time_from, c.mc_time_to, c.mc_amount, c.mc_tr_type, c.mc_nar,
  c.mc_remarks
FROM Cost_History c LEFT JOIN Matter m ON m.cma_matter = c.mc_matter
WHERE c.mc_ppl = @p_mc_ppl AND c.mc_date >= @p_dateFrom AND c.mc_date <= @p_dateTo AND ifnull(c.mc_units, 0) <> 0
ORDER BY c.mc_date, c.mc_ID;

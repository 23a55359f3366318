-- Stand-in for the database procedure: the time entries (Cost_History type T) of author p_mc_ppl in period p_mc_pno of
-- the financial year beginning p_mc_ybd, by date, with their matter's description.
-- @p_mc_ppl varchar
-- @p_mc_ybd datetime
-- @p_mc_pno int
SELECT h.mc_ID, h.mc_date, h.mc_matter, m.cma_desc, h.mc_exp_type, h.mc_nar, h.mc_units, h.mc_amount, h.mc_work_value,
  h.mc_bill_flag
FROM Cost_History h LEFT JOIN Matter m ON m.cma_matter = h.mc_matter
WHERE h.mc_ppl = @p_mc_ppl AND h.mc_tr_type = 'T' AND date(h.mc_ybd) = date(@p_mc_ybd) AND h.mc_pno = @p_mc_pno
ORDER BY h.mc_date, h.mc_ID;

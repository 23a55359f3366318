-- Stand-in for the database procedure: the costs of each matter of an entity between two financial periods
-- (year beginning date and period number, as Cost_History's mc_ybd and mc_pno): fees (every entry but
-- disbursements), disbursements (mc_tr_type D), their total and the fees' units.
-- @p_wtf_client varchar
-- @p_from_year datetime
-- @p_from_pno int
-- @p_to_year datetime
-- @p_to_pno int
SELECT m.cma_matter, m.cma_desc, m.cma_status,
  sum(CASE WHEN h.mc_tr_type = 'D' THEN 0 ELSE h.mc_amount END) AS fees,
  sum(CASE WHEN h.mc_tr_type = 'D' THEN h.mc_amount ELSE 0 END) AS disbursements,
  sum(h.mc_amount) AS total,
  sum(CASE WHEN h.mc_tr_type = 'D' THEN 0 ELSE h.mc_units END) AS units
FROM Matter m JOIN Cost_History h ON h.mc_matter = m.cma_matter
WHERE m.cma_client = @p_wtf_client
  AND (date(h.mc_ybd) > date(@p_from_year) OR date(h.mc_ybd) = date(@p_from_year) AND h.mc_pno >= @p_from_pno)
  AND (date(h.mc_ybd) < date(@p_to_year) OR date(h.mc_ybd) = date(@p_to_year) AND h.mc_pno <= @p_to_pno)
GROUP BY m.cma_matter, m.cma_desc, m.cma_status
ORDER BY m.cma_matter;

-- Stand-in for the database procedure: the billings of each partner (the cma_partner of the matter) in the financial
-- periods from period p_pno_from of the year beginning p_ybd_from to period p_pno_to of the year beginning p_ybd_to:
-- the costs billed (Cost_History entries with an invoice, mc_binv), their number of invoices, units and amount.
-- @p_ybd_from datetime
-- @p_pno_from int
-- @p_ybd_to datetime
-- @p_pno_to int
SELECT m.cma_partner AS partner, r.re_descript AS partner_name, count(DISTINCT c.mc_binv) AS invoices,
  round(sum(ifnull(c.mc_units, 0)), 2) AS units, round(sum(ifnull(c.mc_amount, 0)), 2) AS billed
FROM Cost_History c JOIN Matter m ON m.cma_matter = c.mc_matter LEFT JOIN Resources r ON r.re_res_no = m.cma_partner
WHERE ifnull(c.mc_binv, '') <> ''
  AND date(c.mc_ybd) || printf('%02d', c.mc_pno) BETWEEN date(@p_ybd_from) || printf('%02d', @p_pno_from)
                                                    AND date(@p_ybd_to) || printf('%02d', @p_pno_to)
GROUP BY m.cma_partner ORDER BY m.cma_partner;

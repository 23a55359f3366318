-- Stand-in for the database procedure: the firm analysis of the costs (Cost_History) of the financial periods from
-- period p_periodf of the year beginning p_datef to period p_periodt of the year beginning p_datet, one row per work
-- unit (p_filter 'W'), author ('A'), matter partner ('P') or matter work type ('T'), else one row for the firm: the
-- number of entries, units, work value and amount, and the amount billed (entries with an invoice, mc_binv).
-- @p_datef datetime
-- @p_periodf int
-- @p_datet datetime
-- @p_periodt int
-- @p_filter varchar
SELECT CASE upper(@p_filter) WHEN 'W' THEN c.mc_work_unit WHEN 'A' THEN c.mc_ppl WHEN 'P' THEN m.cma_partner
         WHEN 'T' THEN m.cma_work_typ ELSE 'FIRM' END AS analysis_code,
  count(*) AS entries, round(sum(ifnull(c.mc_units, 0)), 2) AS units, round(sum(ifnull(c.mc_work_value, 0)), 2) AS work_value,
  round(sum(ifnull(c.mc_amount, 0)), 2) AS amount,
  round(sum(CASE WHEN ifnull(c.mc_binv, '') <> '' THEN ifnull(c.mc_amount, 0) ELSE 0 END), 2) AS billed
FROM Cost_History c LEFT JOIN Matter m ON m.cma_matter = c.mc_matter
WHERE date(c.mc_ybd) || printf('%02d', c.mc_pno) BETWEEN date(@p_datef) || printf('%02d', @p_periodf)
                                                    AND date(@p_datet) || printf('%02d', @p_periodt)
GROUP BY 1 ORDER BY 1;

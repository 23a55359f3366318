-- Stand-in for the database procedure: the cost transactions statement of the listed matters (comma separated) from
-- w_datef to w_datet: each cost, or (w_activity 'Y') the totals per matter and expense type; hidden costs only when
-- w_show is 'Y', costs left out of billing not when w_exclude is 'Y'.
-- @w_matter_list varchar
-- @w_datef datetime
-- @w_datet datetime
-- @w_show varchar
-- @w_exclude varchar
-- @w_activity varchar
SELECT c.mc_matter AS matter, m.cma_desc AS matter_desc, c.mc_date AS date, c.mc_tr_type AS type, c.mc_exp_type AS activity,
  c.mc_person_no AS author, c.mc_nar AS narrative, c.mc_units AS units, c.mc_amount AS amount, c.mc_binv AS bill
FROM Cost_History c LEFT JOIN Matter m ON m.cma_matter = c.mc_matter
WHERE @w_activity <> 'Y' AND ',' || replace(@w_matter_list, ' ', '') || ',' LIKE '%,' || c.mc_matter || ',%' AND c.mc_date BETWEEN @w_datef AND @w_datet
  AND (@w_show = 'Y' OR ifnull(c.mc_flag, '') <> 'H') AND (@w_exclude <> 'Y' OR ifnull(c.mc_bill_flag, '') <> 'X')
UNION ALL
SELECT c.mc_matter, m.cma_desc, NULL, NULL, c.mc_exp_type, NULL, NULL, sum(c.mc_units), sum(c.mc_amount), NULL
FROM Cost_History c LEFT JOIN Matter m ON m.cma_matter = c.mc_matter
WHERE @w_activity = 'Y' AND ',' || replace(@w_matter_list, ' ', '') || ',' LIKE '%,' || c.mc_matter || ',%' AND c.mc_date BETWEEN @w_datef AND @w_datet
  AND (@w_show = 'Y' OR ifnull(c.mc_flag, '') <> 'H') AND (@w_exclude <> 'Y' OR ifnull(c.mc_bill_flag, '') <> 'X')
GROUP BY c.mc_matter, m.cma_desc, c.mc_exp_type
ORDER BY 1, 3, 5;

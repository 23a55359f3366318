-- Stand-in for the database procedure: what the work on an entity's matters of a charge type would have cost: for
-- each matter of client p_client_no with charge type p_chg_type (empty: any) that has fees (cost types other than
-- D and AD) dated p_date_from to p_date_to, their time and scale units, the amount recorded, and their value at
-- scale p_scale (empty: the matter's own), each cost at the charge rate (ChargeRates) of that scale and its
-- activity for its author's resource type, else for any type, in force on its date (as srvcm_cmrate charges).
-- @p_client_no varchar
-- @p_chg_type varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_scale varchar
SELECT client_no, cma_matter, cma_desc, cma_chg_type, scale, sum(units) AS units, sum(scale_units) AS scale_units,
  sum(amount) AS amount, round(sum(value), 2) AS value
FROM (SELECT m.cma_client AS client_no, m.cma_matter, m.cma_desc, m.cma_chg_type, ifnull(nullif(@p_scale, ''), m.cma_scale) AS scale,
    ifnull(h.mc_units, 0) AS units, ifnull(h.mc_scale_units, 0) AS scale_units, ifnull(h.mc_amount, 0) AS amount,
    ifnull((SELECT ifnull(h.mc_units, 0) * ifnull(CASE WHEN r.mrc_date IS NULL OR h.mc_date >= r.mrc_date THEN r.mrc_rate ELSE r.mrc_old_rate END, 0)
        + ifnull(h.mc_scale_units, 0) * ifnull(CASE WHEN r.mrc_date IS NULL OR h.mc_date >= r.mrc_date THEN r.mrc_scale_rate ELSE r.mrc_old_scale_rate END, 0)
      FROM ChargeRates r LEFT JOIN Resources e ON e.re_res_no = h.mc_ppl
      WHERE r.mrc_scale = ifnull(nullif(@p_scale, ''), m.cma_scale) AND r.mrc_act_code = h.mc_exp_type
        AND (r.mrc_res_type = e.re_type OR ifnull(r.mrc_res_type, '') = '')
      ORDER BY ifnull(r.mrc_res_type, '') = '' LIMIT 1), 0) AS value
  FROM Matter m JOIN Cost_History h ON h.mc_matter = m.cma_matter
  WHERE m.cma_client = @p_client_no AND (ifnull(@p_chg_type, '') = '' OR m.cma_chg_type = @p_chg_type)
    AND h.mc_tr_type NOT IN ('D', 'AD') AND h.mc_date >= @p_date_from AND h.mc_date <= @p_date_to)
GROUP BY cma_matter ORDER BY cma_matter;

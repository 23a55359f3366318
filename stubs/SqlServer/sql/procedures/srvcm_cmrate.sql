-- Stand-in for the database procedure: the charge of time and scale units of an activity (w_mct_exp_type) by an
-- author on a scale, from the charge rate (ChargeRates) of that scale and activity for the author's resource type
-- (else for any type), at the rate in force on w_date (mrc_old_rate before mrc_date): w_amount and w_work_value are
-- the time units at the rate plus the scale units at the scale rate, w_scale_amount the scale part; with no cost
-- rates kept, w_act_cost is the same charge. No rate: all 0 and w_message says so. w_cma_chg_type does not change
-- it.
-- @w_mct_ppl varchar
-- @w_cma_scale varchar
-- @w_cma_chg_type varchar
-- @w_mct_exp_type varchar
-- @w_time_units decimal
-- @w_scale_units decimal
-- @w_date datetime
-- @w_amount decimal OUTPUT
-- @w_act_cost decimal OUTPUT
-- @w_work_value decimal OUTPUT
-- @w_scale_amount decimal OUTPUT
-- @w_message varchar OUTPUT
SELECT 0 AS "@w_amount", 0 AS "@w_act_cost", 0 AS "@w_work_value", 0 AS "@w_scale_amount",
  'No charge rate for scale ' || ifnull(@w_cma_scale, '') || ' and activity ' || ifnull(@w_mct_exp_type, '') || '.' AS "@w_message";
SELECT round(ifnull(@w_time_units, 0) * ifnull(rate, 0) + ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2) AS "@w_amount",
  round(ifnull(@w_time_units, 0) * ifnull(rate, 0) + ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2) AS "@w_act_cost",
  round(ifnull(@w_time_units, 0) * ifnull(rate, 0) + ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2) AS "@w_work_value",
  round(ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2) AS "@w_scale_amount", NULL AS "@w_message"
FROM (SELECT CASE WHEN r.mrc_date IS NULL OR @w_date >= r.mrc_date THEN r.mrc_rate ELSE r.mrc_old_rate END AS rate,
    CASE WHEN r.mrc_date IS NULL OR @w_date >= r.mrc_date THEN r.mrc_scale_rate ELSE r.mrc_old_scale_rate END AS scale_rate
  FROM ChargeRates r LEFT JOIN Resources e ON e.re_res_no = @w_mct_ppl
  WHERE r.mrc_scale = @w_cma_scale AND r.mrc_act_code = @w_mct_exp_type AND (r.mrc_res_type = e.re_type OR ifnull(r.mrc_res_type, '') = '')
  ORDER BY ifnull(r.mrc_res_type, '') = '' LIMIT 1);

-- Stand-in for the database procedure: the charge srvcm_cmrate works out, as one row: w_amount, w_act_cost,
-- w_work_value, w_scale_amount (money) and w_message, with the rate and scale rate used.
-- @w_mct_ppl varchar
-- @w_cma_scale varchar
-- @w_cma_chg_type varchar
-- @w_mct_exp_type varchar
-- @w_time_units decimal
-- @w_scale_units decimal
-- @w_date datetime
CREATE TEMP TABLE IF NOT EXISTS charge_rate (w_amount decimal(15,2), w_act_cost decimal(15,2), w_work_value decimal(15,2), w_scale_amount decimal(15,2),
  w_rate decimal(15,2), w_scale_rate decimal(15,2), w_message varchar);
DELETE FROM temp.charge_rate;
INSERT INTO temp.charge_rate
SELECT round(ifnull(@w_time_units, 0) * ifnull(rate, 0) + ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2),
  round(ifnull(@w_time_units, 0) * ifnull(rate, 0) + ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2),
  round(ifnull(@w_time_units, 0) * ifnull(rate, 0) + ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2),
  round(ifnull(@w_scale_units, 0) * ifnull(scale_rate, 0), 2), rate, scale_rate, NULL
FROM (SELECT CASE WHEN r.mrc_date IS NULL OR @w_date >= r.mrc_date THEN r.mrc_rate ELSE r.mrc_old_rate END AS rate,
    CASE WHEN r.mrc_date IS NULL OR @w_date >= r.mrc_date THEN r.mrc_scale_rate ELSE r.mrc_old_scale_rate END AS scale_rate
  FROM ChargeRates r LEFT JOIN Resources e ON e.re_res_no = @w_mct_ppl
  WHERE r.mrc_scale = @w_cma_scale AND r.mrc_act_code = @w_mct_exp_type AND (r.mrc_res_type = e.re_type OR ifnull(r.mrc_res_type, '') = '')
  ORDER BY ifnull(r.mrc_res_type, '') = '' LIMIT 1);
INSERT INTO temp.charge_rate SELECT 0, 0, 0, 0, 0, 0, 'No charge rate for scale ' || ifnull(@w_cma_scale, '') || ' and activity ' || ifnull(@w_mct_exp_type, '') || '.'
WHERE NOT EXISTS (SELECT 1 FROM temp.charge_rate);
SELECT * FROM temp.charge_rate;

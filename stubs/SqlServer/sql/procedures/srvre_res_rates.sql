-- Stand-in for the database procedure: the charge rates of the lawyers (resources not terminated) for activity p_base
-- on scale p_scale (the scale of matter p_matter when that is not 0): for each, the charge rate of that scale and
-- activity for their resource type, else for any type (ChargeRates; time rate and scale rate in force today, the old
-- ones before mrc_date), else their own charge rate (re_chg_rate). p_form does not change the rows.
-- @p_base varchar
-- @p_matter int
-- @p_scale varchar
-- @p_form varchar
SELECT coalesce((SELECT cma_scale FROM Matter WHERE cma_matter = @p_matter AND @p_matter <> 0), @p_scale) AS "@scale";
SELECT e.re_res_no, e.re_descript, e.re_type, e.re_position, @scale AS scale, @p_base AS activity,
  ifnull((SELECT CASE WHEN r.mrc_date IS NULL OR date(r.mrc_date) <= date('now', 'localtime')
      THEN r.mrc_rate ELSE r.mrc_old_rate END
    FROM ChargeRates r WHERE r.mrc_scale = @scale AND r.mrc_act_code = @p_base
    AND (r.mrc_res_type = e.re_type OR ifnull(r.mrc_res_type, '') = '') ORDER BY ifnull(r.mrc_res_type, '') = '' LIMIT 1), e.re_chg_rate) AS rate,
  ifnull((SELECT CASE WHEN r.mrc_date IS NULL OR date(r.mrc_date) <= date('now', 'localtime')
      THEN r.mrc_scale_rate ELSE r.mrc_old_scale_rate END
    FROM ChargeRates r WHERE r.mrc_scale = @scale AND r.mrc_act_code = @p_base
    AND (r.mrc_res_type = e.re_type OR ifnull(r.mrc_res_type, '') = '') ORDER BY ifnull(r.mrc_res_type, '') = '' LIMIT 1), 0) AS scale_rate
FROM Resources e
WHERE e.re_date_terminated IS NULL OR date(e.re_date_terminated) > date('now', 'localtime')
ORDER BY e.re_res_no;

-- Stand-in for the database procedure: the management workbench summary of a work unit (empty: the firm) for period
-- w_per_no of year w_year_ind, as srvcm_cmprmr counts it: days debtors and days WIP with their targets (Parameters 'MW'
-- 'DD' and 'DW', Par_Num3), debtors and WIP aged current, 30, 60, 90 days and total, unbilled disbursements, matters
-- opened and closed in the period and open at its end, and w_critical_date 'Y' when a bring-up of its matters (tdl_ref_no) is past its limit date.
-- @w_year_ind varchar
-- @w_per_no int
-- @w_work_unit varchar
-- @w_days_debtors decimal OUTPUT
-- @w_days_debtors_target decimal OUTPUT
-- @w_days_wip decimal OUTPUT
-- @w_days_wip_target decimal OUTPUT
-- @w_cur money OUTPUT
-- @w_30 money OUTPUT
-- @w_60 money OUTPUT
-- @w_90 money OUTPUT
-- @w_tot money OUTPUT
-- @w_wip_cur money OUTPUT
-- @w_wip_30 money OUTPUT
-- @w_wip_60 money OUTPUT
-- @w_wip_90 money OUTPUT
-- @w_wip_tot money OUTPUT
-- @w_ubdis money OUTPUT
-- @w_new_matters int OUTPUT
-- @w_closed_matters int OUTPUT
-- @w_exist_matters int OUTPUT
-- @w_critical_date varchar OUTPUT
SELECT date(Par_Date, CASE WHEN @w_year_ind = 'P' THEN '-1 year' ELSE '+0 days' END) AS "@ybd"
FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD';
SELECT date(@ybd, '+' || (@w_per_no - 1) || ' months') AS "@pstart",
  min(date('now', 'localtime'), date(@ybd, '+' || @w_per_no || ' months', '-1 day')) AS "@asat";
SELECT julianday(@asat) - julianday(@ybd) + 1 AS "@days";
SELECT ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(mc_date)) < 30 THEN mc_amount ELSE 0 END), 0) AS "@w_wip_cur",
  ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(mc_date)) >= 30 AND julianday(@asat) - julianday(date(mc_date)) < 60 THEN mc_amount ELSE 0 END), 0) AS "@w_wip_30",
  ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(mc_date)) >= 60 AND julianday(@asat) - julianday(date(mc_date)) < 90 THEN mc_amount ELSE 0 END), 0) AS "@w_wip_60",
  ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(mc_date)) >= 90 THEN mc_amount ELSE 0 END), 0) AS "@w_wip_90",
  ifnull(sum(mc_amount), 0) AS "@w_wip_tot",
  ifnull(sum(CASE WHEN mc_tr_type = 'D' THEN mc_amount ELSE 0 END), 0) AS "@w_ubdis"
FROM Cost_History WHERE ifnull(mc_bill_flag, '') = '' AND date(mc_date) <= @asat
  AND (ifnull(@w_work_unit, '') = '' OR mc_work_unit = @w_work_unit);
SELECT ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(o.moi_date)) < 30 THEN o.moi_balance ELSE 0 END), 0) AS "@w_cur",
  ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(o.moi_date)) >= 30 AND julianday(@asat) - julianday(date(o.moi_date)) < 60 THEN o.moi_balance ELSE 0 END), 0) AS "@w_30",
  ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(o.moi_date)) >= 60 AND julianday(@asat) - julianday(date(o.moi_date)) < 90 THEN o.moi_balance ELSE 0 END), 0) AS "@w_60",
  ifnull(sum(CASE WHEN julianday(@asat) - julianday(date(o.moi_date)) >= 90 THEN o.moi_balance ELSE 0 END), 0) AS "@w_90",
  ifnull(sum(o.moi_balance), 0) AS "@w_tot"
FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter
WHERE date(o.moi_date) <= @asat AND (ifnull(@w_work_unit, '') = '' OR m.cma_work_typ = @w_work_unit);
SELECT ifnull(sum(CASE WHEN mc_tr_type <> 'D' THEN mc_amount ELSE 0 END), 0) / @days AS "@recorded",
  ifnull(sum(CASE WHEN mc_tr_type <> 'D' AND mc_bill_flag = 'B' THEN mc_amount ELSE 0 END), 0) / @days AS "@billed"
FROM Cost_History WHERE date(mc_ybd) = @ybd AND mc_pno <= @w_per_no AND (ifnull(@w_work_unit, '') = '' OR mc_work_unit = @w_work_unit);
SELECT CASE WHEN @billed <> 0 THEN round(@w_tot / @billed, 1) ELSE 0 END AS "@w_days_debtors",
  CASE WHEN @recorded <> 0 THEN round(@w_wip_tot / @recorded, 1) ELSE 0 END AS "@w_days_wip",
  ifnull((SELECT Par_Num3 FROM Parameters WHERE Par_Type = 'MW' AND Par_Code = 'DD'), 0) AS "@w_days_debtors_target",
  ifnull((SELECT Par_Num3 FROM Parameters WHERE Par_Type = 'MW' AND Par_Code = 'DW'), 0) AS "@w_days_wip_target";
SELECT count(CASE WHEN date(cma_date_op) BETWEEN @pstart AND @asat THEN 1 END) AS "@w_new_matters",
  count(CASE WHEN date(cma_date_cl) BETWEEN @pstart AND @asat THEN 1 END) AS "@w_closed_matters",
  count(CASE WHEN date(cma_date_op) <= @asat AND (cma_date_cl IS NULL OR date(cma_date_cl) > @asat) THEN 1 END) AS "@w_exist_matters"
FROM Matter WHERE ifnull(@w_work_unit, '') = '' OR cma_work_typ = @w_work_unit;
SELECT CASE WHEN EXISTS (SELECT 1 FROM To_Do_List t JOIN Matter m ON CAST(m.cma_matter AS varchar) = t.tdl_ref_no
    WHERE (ifnull(@w_work_unit, '') = '' OR m.cma_work_typ = @w_work_unit) AND date(t.tdl_limit_date) < date('now', 'localtime'))
  THEN 'Y' ELSE 'N' END AS "@w_critical_date";

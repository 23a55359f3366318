-- Stand-in for the database procedure: the unbilled disbursements lock-up: w_option 'S' one row per work unit, 'D' each
-- unbilled disbursement of work unit w_wu with its matter.
-- @w_option varchar
-- @w_wu varchar
SELECT mc_work_unit AS work_unit, NULL AS mc_matter, NULL AS mc_date, NULL AS mc_nar, count(*) AS items, round(sum(mc_amount), 2) AS amount
FROM Cost_History WHERE @w_option = 'S' AND mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '' GROUP BY mc_work_unit
UNION ALL
SELECT mc_work_unit, mc_matter, mc_date, mc_nar, 1, mc_amount
FROM Cost_History WHERE @w_option = 'D' AND mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '' AND mc_work_unit = @w_wu
ORDER BY 1, 2, 3;

-- Stand-in for the database procedure: the performance of author p_rep_res_no in every period they recorded costs
-- in (Cost_History by mc_ybd and mc_pno), latest year first: the units and value of their time (type T), the value of
-- their costs of the period billed (bill flag B) and written off (W), and the fee and units targets of their budget
-- for that period (Resource_Targets rt_target_N, rt_total_units_N; 0 without one).
-- @p_rep_res_no varchar
SELECT p.*, ifnull(CASE p.rep_pno WHEN 1 THEN t.rt_target_1 WHEN 2 THEN t.rt_target_2 WHEN 3 THEN t.rt_target_3
    WHEN 4 THEN t.rt_target_4 WHEN 5 THEN t.rt_target_5 WHEN 6 THEN t.rt_target_6 WHEN 7 THEN t.rt_target_7
    WHEN 8 THEN t.rt_target_8 WHEN 9 THEN t.rt_target_9 WHEN 10 THEN t.rt_target_10 WHEN 11 THEN t.rt_target_11
    WHEN 12 THEN t.rt_target_12 WHEN 13 THEN t.rt_target_13 END, 0) AS rep_target,
  ifnull(CASE p.rep_pno WHEN 1 THEN t.rt_total_units_1 WHEN 2 THEN t.rt_total_units_2 WHEN 3 THEN t.rt_total_units_3
    WHEN 4 THEN t.rt_total_units_4 WHEN 5 THEN t.rt_total_units_5 WHEN 6 THEN t.rt_total_units_6 WHEN 7 THEN t.rt_total_units_7
    WHEN 8 THEN t.rt_total_units_8 WHEN 9 THEN t.rt_total_units_9 WHEN 10 THEN t.rt_total_units_10
    WHEN 11 THEN t.rt_total_units_11 WHEN 12 THEN t.rt_total_units_12 WHEN 13 THEN t.rt_total_units_13 END, 0) AS rep_target_units
FROM (SELECT mc_ppl AS rep_res_no, mc_ybd AS rep_ybd, mc_pno AS rep_pno,
    round(sum(CASE WHEN mc_tr_type = 'T' THEN ifnull(mc_units, 0) ELSE 0 END), 2) AS rep_units,
    round(sum(CASE WHEN mc_tr_type = 'T' THEN ifnull(mc_amount, 0) ELSE 0 END), 2) AS rep_value,
    round(sum(CASE WHEN mc_bill_flag = 'B' THEN ifnull(mc_amount, 0) ELSE 0 END), 2) AS rep_billed,
    round(sum(CASE WHEN mc_bill_flag = 'W' THEN ifnull(mc_amount, 0) ELSE 0 END), 2) AS rep_written_off
  FROM Cost_History WHERE mc_ppl = @p_rep_res_no GROUP BY mc_ppl, mc_ybd, mc_pno) p
  LEFT JOIN Resource_Targets t ON t.rt_res_no = p.rep_res_no AND date(t.rt_ybd) = date(p.rep_ybd)
ORDER BY p.rep_ybd DESC, p.rep_pno;

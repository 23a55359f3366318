-- Stand-in for the database procedure: saves one resource budget (Resource_Targets). p_action 'Add' inserts it,
-- any other action updates row p_rt_id if its action date is still p_rt_act_date (error 50000 if not); both stamp
-- the action date.
-- @p_action varchar
-- @p_rt_act_date datetime
-- @p_rt_act_rate decimal
-- @p_rt_act_usr varchar
-- @p_rt_fixed varchar
-- @p_rt_gno_days int
-- @p_rt_gtarget decimal
-- @p_rt_gtotal_units decimal
-- @p_rt_id int
-- @p_rt_no_days_1 int
-- @p_rt_no_days_10 int
-- @p_rt_no_days_11 int
-- @p_rt_no_days_12 int
-- @p_rt_no_days_13 int
-- @p_rt_no_days_2 int
-- @p_rt_no_days_3 int
-- @p_rt_no_days_4 int
-- @p_rt_no_days_5 int
-- @p_rt_no_days_6 int
-- @p_rt_no_days_7 int
-- @p_rt_no_days_8 int
-- @p_rt_no_days_9 int
-- @p_rt_op_wip decimal
-- @p_rt_rate decimal
-- @p_rt_res_no varchar
-- @p_rt_target_1 decimal
-- @p_rt_target_10 decimal
-- @p_rt_target_11 decimal
-- @p_rt_target_12 decimal
-- @p_rt_target_13 decimal
-- @p_rt_target_2 decimal
-- @p_rt_target_3 decimal
-- @p_rt_target_4 decimal
-- @p_rt_target_5 decimal
-- @p_rt_target_6 decimal
-- @p_rt_target_7 decimal
-- @p_rt_target_8 decimal
-- @p_rt_target_9 decimal
-- @p_rt_total_units_1 decimal
-- @p_rt_total_units_10 decimal
-- @p_rt_total_units_11 decimal
-- @p_rt_total_units_12 decimal
-- @p_rt_total_units_13 decimal
-- @p_rt_total_units_2 decimal
-- @p_rt_total_units_3 decimal
-- @p_rt_total_units_4 decimal
-- @p_rt_total_units_5 decimal
-- @p_rt_total_units_6 decimal
-- @p_rt_total_units_7 decimal
-- @p_rt_total_units_8 decimal
-- @p_rt_total_units_9 decimal
-- @p_rt_units_1 decimal
-- @p_rt_units_10 decimal
-- @p_rt_units_11 decimal
-- @p_rt_units_12 decimal
-- @p_rt_units_13 decimal
-- @p_rt_units_2 decimal
-- @p_rt_units_3 decimal
-- @p_rt_units_4 decimal
-- @p_rt_units_5 decimal
-- @p_rt_units_6 decimal
-- @p_rt_units_7 decimal
-- @p_rt_units_8 decimal
-- @p_rt_units_9 decimal
-- @p_rt_wip_1 decimal
-- @p_rt_wip_10 decimal
-- @p_rt_wip_11 decimal
-- @p_rt_wip_12 decimal
-- @p_rt_wip_13 decimal
-- @p_rt_wip_2 decimal
-- @p_rt_wip_3 decimal
-- @p_rt_wip_4 decimal
-- @p_rt_wip_5 decimal
-- @p_rt_wip_6 decimal
-- @p_rt_wip_7 decimal
-- @p_rt_wip_8 decimal
-- @p_rt_wip_9 decimal
-- @p_rt_wo_pc_1 decimal
-- @p_rt_wo_pc_10 decimal
-- @p_rt_wo_pc_11 decimal
-- @p_rt_wo_pc_12 decimal
-- @p_rt_wo_pc_13 decimal
-- @p_rt_wo_pc_2 decimal
-- @p_rt_wo_pc_3 decimal
-- @p_rt_wo_pc_4 decimal
-- @p_rt_wo_pc_5 decimal
-- @p_rt_wo_pc_6 decimal
-- @p_rt_wo_pc_7 decimal
-- @p_rt_wo_pc_8 decimal
-- @p_rt_wo_pc_9 decimal
-- @p_rt_ybd datetime
-- @p_rt_workdone_pc decimal
-- @p_rt_bfwip_pc decimal
-- @p_rt_billing_template varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The resource budget was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Resource_Targets WHERE rt_ID = @p_rt_id AND rt_act_date IS @p_rt_act_date);
INSERT INTO Resource_Targets (rt_act_rate, rt_act_usr, rt_fixed, rt_gno_days, rt_gtarget, rt_gtotal_units,
  rt_no_days_1, rt_no_days_10, rt_no_days_11, rt_no_days_12, rt_no_days_13, rt_no_days_2, rt_no_days_3, rt_no_days_4,
  rt_no_days_5, rt_no_days_6, rt_no_days_7, rt_no_days_8, rt_no_days_9, rt_op_wip, rt_rate, rt_res_no, rt_target_1,
  rt_target_10, rt_target_11, rt_target_12, rt_target_13, rt_target_2, rt_target_3, rt_target_4, rt_target_5,
  rt_target_6, rt_target_7, rt_target_8, rt_target_9, rt_total_units_1, rt_total_units_10, rt_total_units_11,
  rt_total_units_12, rt_total_units_13, rt_total_units_2, rt_total_units_3, rt_total_units_4, rt_total_units_5,
  rt_total_units_6, rt_total_units_7, rt_total_units_8, rt_total_units_9, rt_units_1, rt_units_10, rt_units_11,
  rt_units_12, rt_units_13, rt_units_2, rt_units_3, rt_units_4, rt_units_5, rt_units_6, rt_units_7, rt_units_8,
  rt_units_9, rt_wip_1, rt_wip_10, rt_wip_11, rt_wip_12, rt_wip_13, rt_wip_2, rt_wip_3, rt_wip_4, rt_wip_5, rt_wip_6,
  rt_wip_7, rt_wip_8, rt_wip_9, rt_wo_pc_1, rt_wo_pc_10, rt_wo_pc_11, rt_wo_pc_12, rt_wo_pc_13, rt_wo_pc_2,
  rt_wo_pc_3, rt_wo_pc_4, rt_wo_pc_5, rt_wo_pc_6, rt_wo_pc_7, rt_wo_pc_8, rt_wo_pc_9, rt_ybd, rt_workdone_pc,
  rt_bfwip_pc, rt_billing_template, rt_act_date)
SELECT @p_rt_act_rate, @p_rt_act_usr, @p_rt_fixed, @p_rt_gno_days, @p_rt_gtarget, @p_rt_gtotal_units, @p_rt_no_days_1,
  @p_rt_no_days_10, @p_rt_no_days_11, @p_rt_no_days_12, @p_rt_no_days_13, @p_rt_no_days_2, @p_rt_no_days_3,
  @p_rt_no_days_4, @p_rt_no_days_5, @p_rt_no_days_6, @p_rt_no_days_7, @p_rt_no_days_8, @p_rt_no_days_9, @p_rt_op_wip,
  @p_rt_rate, @p_rt_res_no, @p_rt_target_1, @p_rt_target_10, @p_rt_target_11, @p_rt_target_12, @p_rt_target_13,
  @p_rt_target_2, @p_rt_target_3, @p_rt_target_4, @p_rt_target_5, @p_rt_target_6, @p_rt_target_7, @p_rt_target_8,
  @p_rt_target_9, @p_rt_total_units_1, @p_rt_total_units_10, @p_rt_total_units_11, @p_rt_total_units_12,
  @p_rt_total_units_13, @p_rt_total_units_2, @p_rt_total_units_3, @p_rt_total_units_4, @p_rt_total_units_5,
  @p_rt_total_units_6, @p_rt_total_units_7, @p_rt_total_units_8, @p_rt_total_units_9, @p_rt_units_1, @p_rt_units_10,
  @p_rt_units_11, @p_rt_units_12, @p_rt_units_13, @p_rt_units_2, @p_rt_units_3, @p_rt_units_4, @p_rt_units_5,
  @p_rt_units_6, @p_rt_units_7, @p_rt_units_8, @p_rt_units_9, @p_rt_wip_1, @p_rt_wip_10, @p_rt_wip_11, @p_rt_wip_12,
  @p_rt_wip_13, @p_rt_wip_2, @p_rt_wip_3, @p_rt_wip_4, @p_rt_wip_5, @p_rt_wip_6, @p_rt_wip_7, @p_rt_wip_8,
  @p_rt_wip_9, @p_rt_wo_pc_1, @p_rt_wo_pc_10, @p_rt_wo_pc_11, @p_rt_wo_pc_12, @p_rt_wo_pc_13, @p_rt_wo_pc_2,
  @p_rt_wo_pc_3, @p_rt_wo_pc_4, @p_rt_wo_pc_5, @p_rt_wo_pc_6, @p_rt_wo_pc_7, @p_rt_wo_pc_8, @p_rt_wo_pc_9, @p_rt_ybd,
  @p_rt_workdone_pc, @p_rt_bfwip_pc, @p_rt_billing_template, @now WHERE @p_action = 'Add';
UPDATE Resource_Targets SET rt_act_rate = @p_rt_act_rate, rt_act_usr = @p_rt_act_usr, rt_fixed = @p_rt_fixed,
  rt_gno_days = @p_rt_gno_days, rt_gtarget = @p_rt_gtarget, rt_gtotal_units = @p_rt_gtotal_units, rt_no_days_1 =
  @p_rt_no_days_1, rt_no_days_10 = @p_rt_no_days_10, rt_no_days_11 = @p_rt_no_days_11, rt_no_days_12 =
  @p_rt_no_days_12, rt_no_days_13 = @p_rt_no_days_13, rt_no_days_2 = @p_rt_no_days_2, rt_no_days_3 = @p_rt_no_days_3,
  rt_no_days_4 = @p_rt_no_days_4, rt_no_days_5 = @p_rt_no_days_5, rt_no_days_6 = @p_rt_no_days_6, rt_no_days_7 =
  @p_rt_no_days_7, rt_no_days_8 = @p_rt_no_days_8, rt_no_days_9 = @p_rt_no_days_9, rt_op_wip = @p_rt_op_wip, rt_rate =
  @p_rt_rate, rt_res_no = @p_rt_res_no, rt_target_1 = @p_rt_target_1, rt_target_10 = @p_rt_target_10, rt_target_11 =
  @p_rt_target_11, rt_target_12 = @p_rt_target_12, rt_target_13 = @p_rt_target_13, rt_target_2 = @p_rt_target_2,
  rt_target_3 = @p_rt_target_3, rt_target_4 = @p_rt_target_4, rt_target_5 = @p_rt_target_5, rt_target_6 =
  @p_rt_target_6, rt_target_7 = @p_rt_target_7, rt_target_8 = @p_rt_target_8, rt_target_9 = @p_rt_target_9,
  rt_total_units_1 = @p_rt_total_units_1, rt_total_units_10 = @p_rt_total_units_10, rt_total_units_11 =
  @p_rt_total_units_11, rt_total_units_12 = @p_rt_total_units_12, rt_total_units_13 = @p_rt_total_units_13,
  rt_total_units_2 = @p_rt_total_units_2, rt_total_units_3 = @p_rt_total_units_3, rt_total_units_4 =
  @p_rt_total_units_4, rt_total_units_5 = @p_rt_total_units_5, rt_total_units_6 = @p_rt_total_units_6,
  rt_total_units_7 = @p_rt_total_units_7, rt_total_units_8 = @p_rt_total_units_8, rt_total_units_9 =
  @p_rt_total_units_9, rt_units_1 = @p_rt_units_1, rt_units_10 = @p_rt_units_10, rt_units_11 = @p_rt_units_11,
  rt_units_12 = @p_rt_units_12, rt_units_13 = @p_rt_units_13, rt_units_2 = @p_rt_units_2, rt_units_3 = @p_rt_units_3,
  rt_units_4 = @p_rt_units_4, rt_units_5 = @p_rt_units_5, rt_units_6 = @p_rt_units_6, rt_units_7 = @p_rt_units_7,
  rt_units_8 = @p_rt_units_8, rt_units_9 = @p_rt_units_9, rt_wip_1 = @p_rt_wip_1, rt_wip_10 = @p_rt_wip_10, rt_wip_11
  = @p_rt_wip_11, rt_wip_12 = @p_rt_wip_12, rt_wip_13 = @p_rt_wip_13, rt_wip_2 = @p_rt_wip_2, rt_wip_3 = @p_rt_wip_3,
  rt_wip_4 = @p_rt_wip_4, rt_wip_5 = @p_rt_wip_5, rt_wip_6 = @p_rt_wip_6, rt_wip_7 = @p_rt_wip_7, rt_wip_8 =
  @p_rt_wip_8, rt_wip_9 = @p_rt_wip_9, rt_wo_pc_1 = @p_rt_wo_pc_1, rt_wo_pc_10 = @p_rt_wo_pc_10, rt_wo_pc_11 =
  @p_rt_wo_pc_11, rt_wo_pc_12 = @p_rt_wo_pc_12, rt_wo_pc_13 = @p_rt_wo_pc_13, rt_wo_pc_2 = @p_rt_wo_pc_2, rt_wo_pc_3 =
  @p_rt_wo_pc_3, rt_wo_pc_4 = @p_rt_wo_pc_4, rt_wo_pc_5 = @p_rt_wo_pc_5, rt_wo_pc_6 = @p_rt_wo_pc_6, rt_wo_pc_7 =
  @p_rt_wo_pc_7, rt_wo_pc_8 = @p_rt_wo_pc_8, rt_wo_pc_9 = @p_rt_wo_pc_9, rt_ybd = @p_rt_ybd, rt_workdone_pc =
  @p_rt_workdone_pc, rt_bfwip_pc = @p_rt_bfwip_pc, rt_billing_template = @p_rt_billing_template, rt_act_date = @now
WHERE @p_action <> 'Add' AND rt_ID = @p_rt_id;

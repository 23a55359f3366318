-- Stand-in for the database procedure: saves one budget days record (Resource_Days). p_action 'Add' inserts it,
-- any other action updates row p_rd_id if its action date is still p_rd_act_date (error 50000 if not); both stamp
-- the action date.
-- @p_action varchar
-- @p_rd_act_date datetime
-- @p_rd_act_usr varchar
-- @p_rd_bud varchar
-- @p_rd_days_1 int
-- @p_rd_days_10 int
-- @p_rd_days_11 int
-- @p_rd_days_12 int
-- @p_rd_days_13 int
-- @p_rd_days_2 int
-- @p_rd_days_3 int
-- @p_rd_days_4 int
-- @p_rd_days_5 int
-- @p_rd_days_6 int
-- @p_rd_days_7 int
-- @p_rd_days_8 int
-- @p_rd_days_9 int
-- @p_rd_days_debtors decimal
-- @p_rd_days_wip decimal
-- @p_rd_default_leave int
-- @p_rd_default_units decimal
-- @p_rd_default_wo int
-- @p_rd_first_day_1 datetime
-- @p_rd_first_day_2 datetime
-- @p_rd_first_day_3 datetime
-- @p_rd_first_day_4 datetime
-- @p_rd_first_day_5 datetime
-- @p_rd_first_day_6 datetime
-- @p_rd_first_day_7 datetime
-- @p_rd_first_day_8 datetime
-- @p_rd_first_day_9 datetime
-- @p_rd_first_day_10 datetime
-- @p_rd_first_day_11 datetime
-- @p_rd_first_day_12 datetime
-- @p_rd_first_day_13 datetime
-- @p_rd_id int
-- @p_rd_ybd datetime
-- @p_rd_bfwip_pc decimal
-- @p_rd_workdone_pc decimal
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The budget days record was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Resource_Days WHERE rd_ID = @p_rd_id AND rd_act_date IS @p_rd_act_date);
INSERT INTO Resource_Days (rd_act_usr, rd_bud, rd_days_1, rd_days_10, rd_days_11, rd_days_12, rd_days_13, rd_days_2,
  rd_days_3, rd_days_4, rd_days_5, rd_days_6, rd_days_7, rd_days_8, rd_days_9, rd_days_debtors, rd_days_wip,
  rd_default_leave, rd_default_units, rd_default_wo, rd_first_day_1, rd_first_day_2, rd_first_day_3, rd_first_day_4,
  rd_first_day_5, rd_first_day_6, rd_first_day_7, rd_first_day_8, rd_first_day_9, rd_first_day_10, rd_first_day_11,
  rd_first_day_12, rd_first_day_13, rd_ybd, rd_bfwip_pc, rd_workdone_pc, rd_act_date)
SELECT @p_rd_act_usr, @p_rd_bud, @p_rd_days_1, @p_rd_days_10, @p_rd_days_11, @p_rd_days_12, @p_rd_days_13,
  @p_rd_days_2, @p_rd_days_3, @p_rd_days_4, @p_rd_days_5, @p_rd_days_6, @p_rd_days_7, @p_rd_days_8, @p_rd_days_9,
  @p_rd_days_debtors, @p_rd_days_wip, @p_rd_default_leave, @p_rd_default_units, @p_rd_default_wo, @p_rd_first_day_1,
  @p_rd_first_day_2, @p_rd_first_day_3, @p_rd_first_day_4, @p_rd_first_day_5, @p_rd_first_day_6, @p_rd_first_day_7,
  @p_rd_first_day_8, @p_rd_first_day_9, @p_rd_first_day_10, @p_rd_first_day_11, @p_rd_first_day_12,
  @p_rd_first_day_13, @p_rd_ybd, @p_rd_bfwip_pc, @p_rd_workdone_pc, @now WHERE @p_action = 'Add';
UPDATE Resource_Days SET rd_act_usr = @p_rd_act_usr, rd_bud = @p_rd_bud, rd_days_1 = @p_rd_days_1, rd_days_10 =
  @p_rd_days_10, rd_days_11 = @p_rd_days_11, rd_days_12 = @p_rd_days_12, rd_days_13 = @p_rd_days_13, rd_days_2 =
  @p_rd_days_2, rd_days_3 = @p_rd_days_3, rd_days_4 = @p_rd_days_4, rd_days_5 = @p_rd_days_5, rd_days_6 =
  @p_rd_days_6, rd_days_7 = @p_rd_days_7, rd_days_8 = @p_rd_days_8, rd_days_9 = @p_rd_days_9, rd_days_debtors =
  @p_rd_days_debtors, rd_days_wip = @p_rd_days_wip, rd_default_leave = @p_rd_default_leave, rd_default_units =
  @p_rd_default_units, rd_default_wo = @p_rd_default_wo, rd_first_day_1 = @p_rd_first_day_1, rd_first_day_2 =
  @p_rd_first_day_2, rd_first_day_3 = @p_rd_first_day_3, rd_first_day_4 = @p_rd_first_day_4, rd_first_day_5 =
  @p_rd_first_day_5, rd_first_day_6 = @p_rd_first_day_6, rd_first_day_7 = @p_rd_first_day_7, rd_first_day_8 =
  @p_rd_first_day_8, rd_first_day_9 = @p_rd_first_day_9, rd_first_day_10 = @p_rd_first_day_10, rd_first_day_11 =
  @p_rd_first_day_11, rd_first_day_12 = @p_rd_first_day_12, rd_first_day_13 = @p_rd_first_day_13, rd_ybd = @p_rd_ybd,
  rd_bfwip_pc = @p_rd_bfwip_pc, rd_workdone_pc = @p_rd_workdone_pc, rd_act_date = @now
WHERE @p_action <> 'Add' AND rd_ID = @p_rd_id;

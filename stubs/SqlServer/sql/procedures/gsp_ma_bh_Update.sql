-- Stand-in for the database procedure: saves one benchmark. p_action 'Add' inserts it; 'Modify' updates it if
-- its action date is still the one read (error 50000 if not, or if it no longer exists). Both stamp a new action
-- date. Benchmark codes are unique.
-- @p_action varchar
-- @p_bh_id int
-- @p_bh_code varchar
-- @p_bh_work_type varchar
-- @p_bh_status varchar
-- @p_bh_description varchar
-- @p_bh_measure_group varchar
-- @p_bh_act_date datetime
-- @p_bh_act_user varchar
-- @p_bh_days int
-- @p_bh_size varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The benchmark was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Bench_Mark_Header WHERE bh_id = @p_bh_id AND (@p_bh_act_date IS NULL OR bh_act_date = @p_bh_act_date));
INSERT INTO Bench_Mark_Header (bh_act_date, bh_act_user, bh_code, bh_work_type, bh_status, bh_description,
  bh_measure_group, bh_days, bh_size)
SELECT @now, @p_bh_act_user, @p_bh_code, @p_bh_work_type, @p_bh_status, @p_bh_description, @p_bh_measure_group,
  @p_bh_days, @p_bh_size WHERE @p_action = 'Add';
UPDATE Bench_Mark_Header SET bh_act_date = @now, bh_act_user = @p_bh_act_user, bh_code = @p_bh_code,
  bh_work_type = @p_bh_work_type, bh_status = @p_bh_status, bh_description = @p_bh_description,
  bh_measure_group = @p_bh_measure_group, bh_days = @p_bh_days, bh_size = @p_bh_size
WHERE @p_action = 'Modify' AND bh_id = @p_bh_id;

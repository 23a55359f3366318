-- Stand-in for the database procedure: saves one benchmark detail. p_action 'Add' inserts it; 'Modify' updates
-- it if its action date is still the one read (error 50000 if not, or if it no longer exists). Both stamp a new
-- action date. Error 50000 too when no benchmark has its code.
-- @p_action varchar
-- @p_bd_id int
-- @p_bd_code varchar
-- @p_bd_template_type varchar
-- @p_bd_event varchar
-- @p_bd_event_seq int
-- @p_bd_no_days int
-- @p_bd_work_value decimal(15,2)
-- @p_bd_disbursement decimal(15,2)
-- @p_bd_act_date datetime
-- @p_bd_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The benchmark detail was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Bench_Mark_Detail WHERE bd_id = @p_bd_id AND (@p_bd_act_date IS NULL OR bd_act_date = @p_bd_act_date));
SELECT 'Benchmark ' || ifnull(@p_bd_code, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Bench_Mark_Header WHERE bh_code = @p_bd_code);
INSERT INTO Bench_Mark_Detail (bd_act_date, bd_act_user, bd_code, bd_template_type, bd_event, bd_event_seq,
  bd_no_days, bd_work_value, bd_disbursement)
SELECT @now, @p_bd_act_user, @p_bd_code, @p_bd_template_type, @p_bd_event, @p_bd_event_seq, @p_bd_no_days,
  @p_bd_work_value, @p_bd_disbursement WHERE @p_action = 'Add';
UPDATE Bench_Mark_Detail SET bd_act_date = @now, bd_act_user = @p_bd_act_user, bd_code = @p_bd_code,
  bd_template_type = @p_bd_template_type, bd_event = @p_bd_event, bd_event_seq = @p_bd_event_seq,
  bd_no_days = @p_bd_no_days, bd_work_value = @p_bd_work_value, bd_disbursement = @p_bd_disbursement
WHERE @p_action = 'Modify' AND bd_id = @p_bd_id;

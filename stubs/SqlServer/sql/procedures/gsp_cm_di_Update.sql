-- Stand-in for the database procedure: saves one diary appointment. p_action 'Add' inserts it (returning the new
-- di_ID; inserted now by p_di_ins_usr, else by p_di_act_user), 'Modify' updates it if its action date is still
-- the one read (error 50000 if not); both return the new action date. The times travel in the dates:
-- p_di_time and p_di_time_to are not kept.
-- @p_action varchar
-- @p_di_act_date datetime OUTPUT
-- @p_di_act_user varchar
-- @p_di_barrister varchar
-- @p_di_date datetime
-- @p_di_date_to datetime
-- @p_di_details7 varchar
-- @p_di_id int OUTPUT
-- @p_di_ins_usr varchar
-- @p_di_judge varchar
-- @p_di_location varchar
-- @p_di_matter int
-- @p_di_officer varchar
-- @p_di_parties varchar
-- @p_di_personal varchar
-- @p_di_set_alarm int
-- @p_di_time varchar
-- @p_di_time_to varchar
-- @p_di_type varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', di_act_date, '+1 second') FROM Diary WHERE di_ID = @p_di_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The diary appointment was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Diary WHERE di_ID = @p_di_id AND di_act_date = @p_di_act_date);
INSERT INTO Diary (di_act_date, di_act_user, di_barrister, di_date, di_date_to, di_details7, di_ins_date, di_ins_usr,
  di_judge, di_location, di_matter, di_officer, di_parties, di_personal, di_set_alarm, di_type)
SELECT @now, @p_di_act_user, @p_di_barrister, @p_di_date, @p_di_date_to, @p_di_details7, @now,
  ifnull(nullif(@p_di_ins_usr, ''), @p_di_act_user), @p_di_judge, @p_di_location, @p_di_matter, @p_di_officer, @p_di_parties,
  @p_di_personal, @p_di_set_alarm, @p_di_type
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_di_id" WHERE @p_action = 'Add';
UPDATE Diary SET di_act_date = @now, di_act_user = @p_di_act_user, di_barrister = @p_di_barrister, di_date = @p_di_date,
  di_date_to = @p_di_date_to, di_details7 = @p_di_details7, di_judge = @p_di_judge, di_location = @p_di_location,
  di_matter = @p_di_matter, di_officer = @p_di_officer, di_parties = @p_di_parties, di_personal = @p_di_personal,
  di_set_alarm = @p_di_set_alarm, di_type = @p_di_type
WHERE @p_action = 'Modify' AND di_ID = @p_di_id;
SELECT @now AS "@p_di_act_date";

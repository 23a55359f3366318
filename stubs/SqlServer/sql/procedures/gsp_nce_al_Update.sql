-- Stand-in for the database procedure: saves one file alert (a note shown when the file is opened).
-- p_action 'Add' inserts it, any other action updates p_al_id if its action date is still the one read
-- (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_al_act_date datetime OUTPUT
-- @p_al_act_user varchar
-- @p_al_details varchar
-- @p_al_file_ind varchar
-- @p_al_file_no int
-- @p_al_id int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The file alert was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM FileAlerts WHERE al_id = @p_al_id AND al_act_date = @p_al_act_date);
INSERT INTO FileAlerts (al_act_date, al_act_user, al_details, al_file_ind, al_file_no)
SELECT @now, @p_al_act_user, @p_al_details, @p_al_file_ind, @p_al_file_no WHERE @p_action = 'Add';
UPDATE FileAlerts SET al_act_date = @now, al_act_user = @p_al_act_user, al_details = @p_al_details, al_file_ind = @p_al_file_ind,
  al_file_no = @p_al_file_no
WHERE @p_action <> 'Add' AND al_id = @p_al_id;
SELECT @now AS "@p_al_act_date";

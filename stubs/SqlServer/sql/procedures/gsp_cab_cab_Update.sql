-- Stand-in for the database procedure: saves one cabinet. p_action 'Add' inserts it, made by p_cab_act_user
-- (returning the new cab_id); 'Modify' updates it if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cab_act_date datetime
-- @p_cab_act_user varchar
-- @p_cab_file_ind varchar
-- @p_cab_file_no varchar
-- @p_cab_finalised varchar
-- @p_cab_id int OUTPUT
-- @p_cab_name varchar
-- @p_cab_notes varchar
-- @p_cab_sec_level varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', cab_act_date, '+1 second') FROM Cabinets WHERE cab_id = @p_cab_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The cabinet was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Cabinets WHERE cab_id = @p_cab_id AND cab_act_date = @p_cab_act_date);
INSERT INTO Cabinets (cab_act_date, cab_act_user, cab_file_ind, cab_file_no, cab_finalised, cab_ins_user, cab_name, cab_notes, cab_sec_level)
SELECT @now, @p_cab_act_user, @p_cab_file_ind, @p_cab_file_no, @p_cab_finalised, @p_cab_act_user, @p_cab_name, @p_cab_notes, @p_cab_sec_level
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_cab_id" WHERE @p_action = 'Add';
UPDATE Cabinets SET cab_act_date = @now, cab_act_user = @p_cab_act_user, cab_file_ind = @p_cab_file_ind, cab_file_no = @p_cab_file_no,
  cab_finalised = @p_cab_finalised, cab_name = @p_cab_name, cab_notes = @p_cab_notes, cab_sec_level = @p_cab_sec_level
WHERE @p_action = 'Modify' AND cab_id = @p_cab_id;

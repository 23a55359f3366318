-- Stand-in for the database procedure: saves one user's search settings (SqlHelper.UpdateRecords: p_ and each
-- column of the table as usp_ma_sss_getById returns it; p_sss_id in and out). 'Add' inserts them and returns
-- their new sss_id; 'Modify' updates them if their action date is still the one read (error 50000 if not).
-- Settings without a user fail (NULL into NOT NULL).
-- @p_action varchar
-- @p_sss_id int OUTPUT
-- @p_sss_user varchar
-- @p_sss_name varchar = NULL
-- @p_sss_settings varchar = NULL
-- @p_sss_act_date datetime = NULL
-- @p_sss_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The saved search settings were changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Saved_Search_Settings WHERE sss_id = @p_sss_id AND sss_act_date = @p_sss_act_date);
INSERT INTO Saved_Search_Settings (sss_user, sss_name, sss_settings, sss_ins_date, sss_ins_user, sss_act_date, sss_act_user)
SELECT @p_sss_user, @p_sss_name, @p_sss_settings, @now, @p_sss_act_user, @now, @p_sss_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_sss_id" WHERE @p_action = 'Add';
UPDATE Saved_Search_Settings SET sss_user = @p_sss_user, sss_name = @p_sss_name, sss_settings = @p_sss_settings, sss_act_date = @now,
  sss_act_user = @p_sss_act_user
WHERE @p_action = 'Modify' AND sss_id = @p_sss_id;

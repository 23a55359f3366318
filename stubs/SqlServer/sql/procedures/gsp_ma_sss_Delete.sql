-- Stand-in for the database procedure: deletes one user's saved search settings if their action date is still
-- the one read (error 50000 if not).
-- @p_action varchar
-- @p_sss_act_date datetime
-- @p_sss_act_user varchar
-- @p_sss_id int
SELECT 'The saved search settings were changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Saved_Search_Settings WHERE sss_id = @p_sss_id AND sss_act_date = @p_sss_act_date);
DELETE FROM Saved_Search_Settings WHERE sss_id = @p_sss_id;

-- Stand-in for the database procedure: deletes one file request if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_fr_act_date datetime
-- @p_fr_act_user varchar
-- @p_fr_id int
SELECT 'The file request was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM File_Requests WHERE fr_id = @p_fr_id AND fr_act_date = @p_fr_act_date);
DELETE FROM File_Requests WHERE fr_id = @p_fr_id;

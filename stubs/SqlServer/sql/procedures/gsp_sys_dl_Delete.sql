-- Stand-in for the database procedure: deletes one distribution list entry (Distribution_List), row p_dl_id, if
-- its action date is still p_dl_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_dl_act_date datetime
-- @p_dl_act_user varchar
-- @p_dl_id int
SELECT 'The distribution list entry was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Distribution_List WHERE dl_ID = @p_dl_id AND dl_act_date IS @p_dl_act_date);
DELETE FROM Distribution_List WHERE dl_ID = @p_dl_id;

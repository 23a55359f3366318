-- Stand-in for the database procedure: deletes one template view if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_tv_id int
-- @p_tv_act_date datetime
-- @p_tv_act_user varchar
SELECT 'The template view was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Template_View WHERE tv_id = @p_tv_id AND tv_act_date = @p_tv_act_date);
DELETE FROM Template_View WHERE tv_id = @p_tv_id;

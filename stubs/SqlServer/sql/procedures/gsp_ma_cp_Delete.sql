-- Stand-in for the database procedure: deletes one case plan action if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_cp_id int
-- @p_cp_act_date datetime
-- @p_cp_act_user varchar
SELECT 'The case plan action was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Action WHERE cp_id = @p_cp_id AND cp_act_date = @p_cp_act_date);
DELETE FROM Action WHERE cp_id = @p_cp_id;

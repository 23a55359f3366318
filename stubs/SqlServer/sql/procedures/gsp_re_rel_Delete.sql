-- Stand-in for the database procedure: deletes one resource contact (ResList), row p_rel_id, if its action date is
-- still p_rel_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_rel_act_date datetime
-- @p_rel_act_user varchar
-- @p_rel_id int
SELECT 'The resource contact was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ResList WHERE rel_id = @p_rel_id AND rel_act_date IS @p_rel_act_date);
DELETE FROM ResList WHERE rel_id = @p_rel_id;

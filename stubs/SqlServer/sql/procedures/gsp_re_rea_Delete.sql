-- Stand-in for the database procedure: deletes one resource skill (Resource_Attr), row p_rea_id, if its action
-- date is still p_rea_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_rea_act_date datetime
-- @p_rea_act_user varchar
-- @p_rea_id int
SELECT 'The resource skill was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resource_Attr WHERE rea_ID = @p_rea_id AND rea_act_date IS @p_rea_act_date);
DELETE FROM Resource_Attr WHERE rea_ID = @p_rea_id;

-- Stand-in for the database procedure: deletes one budget note if its action date is still the one read.
-- @p_action varchar
-- @p_pn_act_date datetime
-- @p_pn_act_user varchar
-- @p_pn_id int
SELECT 'The note was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM BudgetNotes WHERE pn_id = @p_pn_id AND pn_act_date = @p_pn_act_date);
DELETE FROM BudgetNotes WHERE pn_id = @p_pn_id;

-- Stand-in for the database procedure: deletes one related folio if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_for_act_user varchar
-- @p_for_act_date datetime OUTPUT
-- @p_for_id int
SELECT 'The related folio was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_RelatedFolios WHERE for_id = @p_for_id AND for_act_date = @p_for_act_date);
DELETE FROM ls_RelatedFolios WHERE for_id = @p_for_id;

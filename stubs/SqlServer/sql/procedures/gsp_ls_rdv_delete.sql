-- Stand-in for the database procedure: deletes one related data if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_rdv_act_user varchar
-- @p_rdv_act_date datetime OUTPUT
-- @p_rdv_id int
SELECT 'The related data was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_RelatedData WHERE rdv_id = @p_rdv_id AND rdv_act_date = @p_rdv_act_date);
DELETE FROM ls_RelatedData WHERE rdv_id = @p_rdv_id;

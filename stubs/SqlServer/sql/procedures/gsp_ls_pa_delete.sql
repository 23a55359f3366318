-- Stand-in for the database procedure: deletes one party if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_pa_act_user varchar
-- @p_pa_act_date datetime OUTPUT
-- @p_pa_id int
SELECT 'The party was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Parties WHERE pa_id = @p_pa_id AND pa_act_date = @p_pa_act_date);
DELETE FROM ls_Parties WHERE pa_id = @p_pa_id;

-- Stand-in for the database procedure: deletes one search provider variable if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_spv_act_date datetime
-- @p_spv_act_user varchar
-- @p_spv_id int
SELECT 'The search provider variable was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM SearchProviderVariables WHERE spv_id = @p_spv_id AND spv_act_date = @p_spv_act_date);
DELETE FROM SearchProviderVariables WHERE spv_id = @p_spv_id;

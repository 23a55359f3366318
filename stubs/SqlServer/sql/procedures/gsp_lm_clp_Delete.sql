-- Stand-in for the database procedure: deletes a percentage matter if its action date is still the one read.
-- @p_action varchar
-- @p_clp_act_date datetime
-- @p_clp_act_user varchar
-- @p_clp_id int
SELECT 'The percentage matter was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client_Matters_PC WHERE clp_id = @p_clp_id AND clp_act_date = @p_clp_act_date);
DELETE FROM Client_Matters_PC WHERE clp_id = @p_clp_id;

-- Stand-in for the database procedure: deletes one mapping of a matter to a client web resource if its action
-- date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cwam_act_date datetime
-- @p_cwam_act_user varchar
-- @p_cwam_id int
SELECT 'The matter mapping was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resource_CWA_Matters WHERE cwam_id = @p_cwam_id AND cwam_act_date = @p_cwam_act_date);
DELETE FROM Resource_CWA_Matters WHERE cwam_id = @p_cwam_id;

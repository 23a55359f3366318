-- Stand-in for the database procedure: deletes one brand mapping if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_brm_act_date datetime
-- @p_brm_act_user varchar
-- @p_brm_id int
SELECT 'The brand mapping was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Brands_Mapping WHERE brm_id = @p_brm_id AND brm_act_date = @p_brm_act_date);
DELETE FROM Brands_Mapping WHERE brm_id = @p_brm_id;

-- Stand-in for the database procedure: deletes one case if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_lcma_act_user varchar
-- @p_lcma_act_date datetime OUTPUT
-- @p_lcma_matter int
SELECT 'The case was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_MatterCases WHERE lcma_matter = @p_lcma_matter AND lcma_act_date = @p_lcma_act_date);
DELETE FROM ls_MatterCases WHERE lcma_matter = @p_lcma_matter;

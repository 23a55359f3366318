-- Stand-in for the database procedure: deletes one case attribute if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_lcaf_act_user varchar
-- @p_lcaf_act_date datetime OUTPUT
-- @p_lcaf_id int
SELECT 'The case attribute was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_CaseAttributes WHERE lcaf_id = @p_lcaf_id AND lcaf_act_date = @p_lcaf_act_date);
DELETE FROM ls_CaseAttributes WHERE lcaf_id = @p_lcaf_id;

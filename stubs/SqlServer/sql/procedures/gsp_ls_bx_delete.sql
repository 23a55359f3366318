-- Stand-in for the database procedure: deletes one box if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_bx_act_user varchar
-- @p_bx_act_date datetime OUTPUT
-- @p_bx_id int
SELECT 'The box was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Boxes WHERE bx_id = @p_bx_id AND bx_act_date = @p_bx_act_date);
DELETE FROM ls_Boxes WHERE bx_id = @p_bx_id;

-- Stand-in for the database procedure: deletes one recurring charge if its action date is still the one read (no
-- date: not compared); error 50000 if not, or if it no longer exists. Its allocations go with it.
-- @p_action varchar
-- @p_rc_act_date datetime
-- @p_rc_act_user varchar
-- @p_rc_id int
SELECT 'The recurring charge was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Recurring_Ch WHERE rc_ID = @p_rc_id AND (@p_rc_act_date IS NULL OR rc_act_date = @p_rc_act_date));
DELETE FROM Recurring_Ch_Allocations WHERE rca_rc_id = @p_rc_id;
DELETE FROM Recurring_Ch WHERE rc_ID = @p_rc_id;

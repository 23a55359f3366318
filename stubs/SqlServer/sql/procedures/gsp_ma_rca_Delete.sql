-- Stand-in for the database procedure: deletes one recurring charge allocation if its action date is still the
-- one read (no date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_rca_act_date datetime
-- @p_rca_act_user varchar
-- @p_rca_id int
SELECT 'The recurring charge allocation was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Recurring_Ch_Allocations WHERE rca_id = @p_rca_id AND (@p_rca_act_date IS NULL OR rca_act_date = @p_rca_act_date));
DELETE FROM Recurring_Ch_Allocations WHERE rca_id = @p_rca_id;

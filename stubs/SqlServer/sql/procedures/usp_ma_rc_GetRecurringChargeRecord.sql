-- Stand-in for the database procedure: one recurring charge by its id.
-- @p_rc_id int
SELECT * FROM Recurring_Ch WHERE rc_ID = @p_rc_id;

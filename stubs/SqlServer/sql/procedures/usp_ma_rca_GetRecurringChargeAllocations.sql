-- Stand-in for the database procedure: the allocations of a recurring charge.
-- @p_rca_rc_id int
SELECT * FROM Recurring_Ch_Allocations WHERE rca_rc_id = @p_rca_rc_id ORDER BY rca_id;

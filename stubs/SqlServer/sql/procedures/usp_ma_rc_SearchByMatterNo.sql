-- Stand-in for the database procedure: the recurring charges of a matter, by start date.
-- @p_rc_matter int
SELECT * FROM Recurring_Ch WHERE rc_matter = @p_rc_matter ORDER BY rc_date_st, rc_ID;

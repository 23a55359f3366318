-- Stand-in for the database procedure: the recurring bring-ups in number order; p_max_records 0 gives all.
-- @p_max_records int
SELECT * FROM Recurring_Bringup ORDER BY rbu_ID
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: one recurring bring-up (RecurringBringupDataSet.Recurring_Bringup); no
-- row for an unknown one.
-- @p_rbu_ID int
SELECT * FROM Recurring_Bringup WHERE rbu_ID = @p_rbu_ID;

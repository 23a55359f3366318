-- Stand-in for the database procedure: deletes one recurring bring-up if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_rbu_act_date datetime
-- @p_rbu_act_user varchar
-- @p_rbu_ID int
SELECT 'The recurring bring-up was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Recurring_Bringup WHERE rbu_ID = @p_rbu_ID AND rbu_act_date = @p_rbu_act_date);
DELETE FROM Recurring_Bringup WHERE rbu_ID = @p_rbu_ID;

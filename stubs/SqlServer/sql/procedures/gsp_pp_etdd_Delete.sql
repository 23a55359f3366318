-- Stand-in for the database procedure: deletes one deduction of a pay if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_etdd_act_date datetime
-- @p_etdd_act_user varchar
-- @p_etdd_id int
SELECT 'The deduction was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Tran_Ded WHERE etdd_ID = @p_etdd_id AND etdd_act_date = @p_etdd_act_date);
DELETE FROM Earn_Tran_Ded WHERE etdd_ID = @p_etdd_id;

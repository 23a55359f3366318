-- Stand-in for the database procedure: deletes an instalment arrangement if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_ins_act_date datetime
-- @p_ins_act_user varchar
-- @p_ins_id int
SELECT 'The instalment arrangement was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Installment WHERE ins_ID = @p_ins_id AND ins_act_date = @p_ins_act_date);
DELETE FROM Installment WHERE ins_ID = @p_ins_id;

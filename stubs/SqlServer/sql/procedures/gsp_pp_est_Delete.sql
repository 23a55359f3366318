-- Stand-in for the database procedure: deletes one standard allowance or deduction if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_est_act_date datetime
-- @p_est_act_user varchar
-- @p_est_id int
SELECT 'The standard deduction was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Standard_Allow_Deduct WHERE est_id = @p_est_id AND est_act_date = @p_est_act_date);
DELETE FROM Standard_Allow_Deduct WHERE est_id = @p_est_id;

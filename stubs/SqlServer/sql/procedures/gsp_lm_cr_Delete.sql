-- Stand-in for the database procedure: deletes a revenue record if its action date is still the one read; a billed one
-- stays (error 50000).
-- @p_action varchar
-- @p_cr_act_date datetime
-- @p_cr_act_user varchar
-- @p_cr_id int
SELECT 'The revenue record was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client_Revenue WHERE cr_id = @p_cr_id AND cr_act_date = @p_cr_act_date);
SELECT 'The revenue record has been billed and cannot be deleted.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Client_Revenue WHERE cr_id = @p_cr_id AND ifnull(cr_bill_date, '') <> '');
DELETE FROM Client_Revenue WHERE cr_id = @p_cr_id;

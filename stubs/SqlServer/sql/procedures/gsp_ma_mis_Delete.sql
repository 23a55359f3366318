-- Stand-in for the database procedure: deletes one matter issue if its action date is still the one read
-- (error 50000 if not); its history stays.
-- @p_action varchar
-- @p_mis_act_date datetime
-- @p_mis_act_user varchar
-- @p_mis_issue_no int
SELECT 'The matter issue was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Issues WHERE mis_issue_no = @p_mis_issue_no AND mis_act_date = @p_mis_act_date);
DELETE FROM Matter_Issues WHERE mis_issue_no = @p_mis_issue_no;

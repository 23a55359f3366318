-- Stand-in for the database procedure: deletes one account of the chart, and its budgets, if its action date is still
-- the one read; an account with GL transactions stays.
-- @p_action varchar
-- @p_gl_act_date datetime
-- @p_gl_act_user varchar
-- @p_gl_id int
SELECT 'The account was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Chart WHERE gl_ID = @p_gl_id AND gl_act_date = @p_gl_act_date);
SELECT 'The account ' || gl_acct_no || ' has transactions and cannot be deleted.' AS "@error"
FROM Chart WHERE gl_ID = @p_gl_id AND EXISTS (SELECT 1 FROM gl_history WHERE glf_acct_no = Chart.gl_acct_no);
DELETE FROM ChartControl WHERE glc_acct_no = (SELECT gl_acct_no FROM Chart WHERE gl_ID = @p_gl_id);
DELETE FROM Chart WHERE gl_ID = @p_gl_id;

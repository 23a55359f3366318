-- Stand-in for the database procedure: whether depreciation dated p_depr_date falls in a period (month) before the one
-- of p_today; the answer is the first value returned, as a bit (result is not set).
-- @p_depr_date datetime
-- @p_today datetime
-- @result int OUTPUT
CREATE TEMP TABLE IF NOT EXISTS prior_period_answer (answer bit);
DELETE FROM prior_period_answer;
INSERT INTO prior_period_answer VALUES (date(@p_depr_date) < date(@p_today, 'start of month'));
SELECT answer FROM prior_period_answer;

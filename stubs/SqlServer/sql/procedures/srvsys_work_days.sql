-- Stand-in for the database procedure: w_days, the number of work days (Monday to Friday) of the current month up to
-- and including today.
-- @w_days int OUTPUT
WITH RECURSIVE d(day) AS (SELECT date('now', 'localtime', 'start of month')
  UNION ALL SELECT date(day, '+1 day') FROM d WHERE day < date('now', 'localtime'))
SELECT count(*) AS "@w_days" FROM d WHERE strftime('%w', day) NOT IN ('0', '6');

-- Stand-in for the database procedure: an employee's reportable fringe benefits of the current ('C') or prior ('P')
-- payroll year (EarningsSummary). w_action 'GET' returns the amount of year w_year in w_fbt (unchanged when none is
-- kept); 'UPDATE' keeps w_fbt as that year's amount. An unknown employee fails (error 50000).
-- @w_action varchar
-- @w_emp_no varchar
-- @w_year varchar
-- @w_fbt money OUTPUT
SELECT 'Employee ' || @w_emp_no || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @w_emp_no);
SELECT ees_fbt AS "@w_fbt" FROM EarningsSummary WHERE @w_action = 'GET' AND ees_emp_no = @w_emp_no AND ees_year = @w_year;
INSERT OR REPLACE INTO EarningsSummary (ees_emp_no, ees_year, ees_fbt)
SELECT @w_emp_no, @w_year, @w_fbt WHERE @w_action = 'UPDATE';

-- Stand-in for the database procedure: the details of the employees whose numbers w_list names (comma-separated) for
-- printing (FormsDataSet.FormData): each employee's master record, by number.
-- @w_list varchar
SELECT * FROM Employee WHERE instr(',' || replace(ifnull(@w_list, ''), ' ', '') || ',', ',' || em_emp_no || ',') > 0 ORDER BY em_emp_no;

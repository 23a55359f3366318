-- Stand-in for the database procedure: the standard allowances and deductions of employee p_est_emp_no
-- (StandardAllowDeductDataSet.Standard_Allow_Deduct).
-- @p_est_emp_no varchar
SELECT est_id, est_act_date, est_amt, est_emp_no, est_ref_no, est_remarks, est_type
FROM Standard_Allow_Deduct WHERE est_emp_no = @p_est_emp_no ORDER BY est_type, est_id;

-- Stand-in for the database procedure: employee p_elc_emp_no's leave by type (LeaveRegDataSet.LeaveControl): the
-- hours accrued and taken, the balance and the date of the last accrual.
-- @p_elc_emp_no varchar
SELECT elr_emp_no AS elc_emp_no, elr_type AS elc_type,
  sum(CASE WHEN elr_tr_type = 'T' THEN 0 ELSE elr_hours END) AS elc_accrued,
  sum(CASE WHEN elr_tr_type = 'T' THEN elr_hours ELSE 0 END) AS elc_taken,
  sum(CASE WHEN elr_tr_type = 'T' THEN -elr_hours ELSE elr_hours END) AS elc_balance,
  max(CASE WHEN elr_tr_type = 'A' THEN elr_date END) AS elc_last_accrual
FROM Leave_Reg WHERE elr_emp_no = @p_elc_emp_no GROUP BY elr_emp_no, elr_type ORDER BY elr_type;

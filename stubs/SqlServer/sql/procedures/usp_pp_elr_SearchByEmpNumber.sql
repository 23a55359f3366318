-- Stand-in for the database procedure: the leave register of employee p_elr_emp_no for leave type p_elr_type (empty
-- gives all types) from p_elr_date on, in date order (LeaveRegDataSet.LeaveRegister).
-- @p_elr_emp_no varchar
-- @p_elr_type varchar
-- @p_elr_date datetime
SELECT elr_ID, elr_act_date, elr_act_usr, elr_amount, elr_audit_no, elr_bal_lv, elr_bank, elr_date, elr_emp_no, elr_hours, elr_nar,
  elr_pay_no, elr_tr_type, elr_type
FROM Leave_Reg WHERE elr_emp_no = @p_elr_emp_no AND (ifnull(@p_elr_type, '') = '' OR elr_type = @p_elr_type) AND elr_date >= @p_elr_date
ORDER BY elr_date, elr_ID;

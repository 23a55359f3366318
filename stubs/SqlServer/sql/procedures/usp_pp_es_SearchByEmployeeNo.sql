-- Stand-in for the database procedure: the superannuation register of employee p_es_emp_no from p_es_date on, in date
-- order (SuperRegDataSet.Super_Reg).
-- @p_es_emp_no varchar
-- @p_es_date datetime
SELECT es_ID, es_act_date, es_act_usr, es_amount, es_audit_no, es_date, es_emp_no, es_nar, es_ord_pay, es_ord_units, es_ref_no, es_type, es_ybd FROM Super_Reg WHERE es_emp_no = @p_es_emp_no AND es_date >= @p_es_date ORDER BY es_date, es_ID;

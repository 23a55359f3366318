-- Stand-in for the database procedure: superannuation register entry p_es_ID (SuperRegDataSet.Super_Reg).
-- @p_es_ID int
SELECT es_ID, es_act_date, es_act_usr, es_amount, es_audit_no, es_date, es_emp_no, es_nar, es_ord_pay, es_ord_units, es_ref_no, es_type, es_ybd FROM Super_Reg WHERE es_ID = @p_es_ID;

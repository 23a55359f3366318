-- Stand-in for the database procedure: the budgets (targets) of resource p_rt_res_no, newest year first.
-- @p_rt_res_no varchar
SELECT * FROM Resource_Targets WHERE rt_res_no = @p_rt_res_no ORDER BY rt_ybd DESC;

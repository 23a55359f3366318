-- Stand-in for the database procedure: the budget of resource p_rt_res_no for the financial year beginning on the
-- day of p_rt_ybd.
-- @p_rt_res_no varchar
-- @p_rt_ybd datetime
SELECT * FROM Resource_Targets WHERE rt_res_no = @p_rt_res_no AND date(rt_ybd) = date(@p_rt_ybd);

-- Stand-in for the database procedure: the audit trail of the budgets (Resource_Targets) of resources p_res_no_from
-- to p_res_no_to up to p_rt_act_date: p_year_ind 'C' the current financial year (parameter 00/YBD), 'N' the next,
-- 'P' the previous, any other value every year; newest change first.
-- @p_rt_act_date datetime
-- @p_year_ind varchar
-- @p_res_no_from varchar
-- @p_res_no_to varchar
SELECT (SELECT Par_Date FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD') AS "@ybd";
SELECT t.rt_res_no, t.rt_ybd, a.* FROM AuditTrail a JOIN Resource_Targets t ON t.rt_ID = a.at_id
WHERE a.at_table = 'Resource_Targets' AND t.rt_res_no BETWEEN @p_res_no_from AND @p_res_no_to
  AND a.at_date <= @p_rt_act_date
  AND (CASE upper(@p_year_ind) WHEN 'C' THEN date(t.rt_ybd) = date(@ybd) WHEN 'N' THEN date(t.rt_ybd) = date(@ybd, '+1 year')
       WHEN 'P' THEN date(t.rt_ybd) = date(@ybd, '-1 year') ELSE 1 END)
ORDER BY a.at_date DESC, a.at_audit_id DESC;

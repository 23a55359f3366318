-- Stand-in for the database procedure: the fee earners' performance of the work units p_wuf to p_wut for printing, as
-- srvcm_cmprmrwp gives it by work unit, for period p_pno of year p_year_ind.
-- @p_wuf varchar
-- @p_wut varchar
-- @p_year_ind varchar
-- @p_pno int
WITH y AS (SELECT date(Par_Date, CASE WHEN @p_year_ind = 'P' THEN '-1 year' ELSE '+0 days' END) AS ybd
  FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'),
c AS (SELECT h.* FROM Cost_History h, y WHERE date(h.mc_ybd) = y.ybd AND h.mc_pno <= @p_pno
  AND (ifnull(@p_wuf, '') = '' OR h.mc_work_unit >= @p_wuf) AND (ifnull(@p_wut, '') = '' OR h.mc_work_unit <= @p_wut))
SELECT c.mc_work_unit AS work_unit, c.mc_person_no AS person_no, ifnull(r.re_descript, c.mc_person_no) AS person_name,
  round(sum(CASE WHEN c.mc_pno = @p_pno AND c.mc_tr_type = 'T' THEN ifnull(c.mc_units, 0) ELSE 0 END), 2) AS period_hours,
  round(sum(CASE WHEN c.mc_tr_type = 'T' THEN ifnull(c.mc_units, 0) ELSE 0 END), 2) AS ytd_hours,
  round(sum(CASE WHEN c.mc_pno = @p_pno AND c.mc_tr_type <> 'D' THEN c.mc_amount ELSE 0 END), 2) AS period_value,
  round(sum(CASE WHEN c.mc_tr_type <> 'D' THEN c.mc_amount ELSE 0 END), 2) AS ytd_value,
  round(sum(CASE WHEN c.mc_tr_type <> 'D' AND c.mc_bill_flag = 'B' THEN c.mc_amount ELSE 0 END), 2) AS ytd_billed
FROM c LEFT JOIN Resources r ON r.re_res_no = c.mc_person_no
GROUP BY c.mc_work_unit, c.mc_person_no ORDER BY c.mc_work_unit, c.mc_person_no;

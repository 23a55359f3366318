-- Stand-in for the database procedure: the fee earners' performance (level 4 of the productivity report) for printing:
-- per fee earner of the keys w_from to w_to (w_seq as srvcm_cmprmr), hours and value recorded and fees billed in period
-- w_per_no and the year to date of year w_year_ind.
-- @w_seq varchar
-- @w_from varchar
-- @w_to varchar
-- @w_year_ind varchar
-- @w_per_no int
-- @w_level int
WITH y AS (SELECT date(Par_Date, CASE WHEN @w_year_ind = 'P' THEN '-1 year' ELSE '+0 days' END) AS ybd
  FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'),
c AS (SELECT * FROM (SELECT CASE WHEN @w_seq = 'P' THEN m.cma_partner WHEN @w_seq = 'O' THEN m.cma_office ELSE h.mc_work_unit END AS k,
    h.* FROM Cost_History h LEFT JOIN Matter m ON m.cma_matter = h.mc_matter, y WHERE date(h.mc_ybd) = y.ybd AND h.mc_pno <= @w_per_no)
  WHERE (ifnull(@w_from, '') = '' OR k >= @w_from) AND (ifnull(@w_to, '') = '' OR k <= @w_to))
SELECT c.k AS group_code, c.mc_person_no AS person_no, ifnull(r.re_descript, c.mc_person_no) AS person_name,
  round(sum(CASE WHEN c.mc_pno = @w_per_no AND c.mc_tr_type = 'T' THEN ifnull(c.mc_units, 0) ELSE 0 END), 2) AS period_hours,
  round(sum(CASE WHEN c.mc_tr_type = 'T' THEN ifnull(c.mc_units, 0) ELSE 0 END), 2) AS ytd_hours,
  round(sum(CASE WHEN c.mc_pno = @w_per_no AND c.mc_tr_type <> 'D' THEN c.mc_amount ELSE 0 END), 2) AS period_value,
  round(sum(CASE WHEN c.mc_tr_type <> 'D' THEN c.mc_amount ELSE 0 END), 2) AS ytd_value,
  round(sum(CASE WHEN c.mc_tr_type <> 'D' AND c.mc_bill_flag = 'B' THEN c.mc_amount ELSE 0 END), 2) AS ytd_billed
FROM c LEFT JOIN Resources r ON r.re_res_no = c.mc_person_no
GROUP BY c.k, c.mc_person_no ORDER BY c.k, c.mc_person_no;

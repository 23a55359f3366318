-- Stand-in for the database procedure: the bill history of resource p_rbh_res_no in period p_rbh_pno of the financial
-- year beginning p_rbh_ybd: one row per bill (Bill_History type B of that period) that charged their work, with the
-- fees, disbursements (Cost_History type D) and units of it billed, by bill date.
-- @p_rbh_res_no varchar
-- @p_rbh_ybd datetime
-- @p_rbh_pno int
SELECT c.mc_ppl AS rbh_res_no, b.mb_ybd AS rbh_ybd, b.mb_pno AS rbh_pno, b.mb_matter AS rbh_matter, m.cma_desc AS rbh_matter_desc,
  b.mb_ref_no AS rbh_ref_no, b.mb_date AS rbh_date,
  round(sum(CASE WHEN ifnull(c.mc_tr_type, '') <> 'D' THEN ifnull(c.mc_amount, 0) ELSE 0 END), 2) AS rbh_fees,
  round(sum(CASE WHEN c.mc_tr_type = 'D' THEN ifnull(c.mc_amount, 0) ELSE 0 END), 2) AS rbh_disbursements,
  round(sum(ifnull(c.mc_units, 0)), 2) AS rbh_units
FROM Bill_History b JOIN Cost_History c ON c.mc_matter = b.mb_matter AND c.mc_binv = b.mb_ref_no AND c.mc_bill_flag = 'B'
  LEFT JOIN Matter m ON m.cma_matter = b.mb_matter
WHERE c.mc_ppl = @p_rbh_res_no AND b.mb_tr_type = 'B' AND date(b.mb_ybd) = date(@p_rbh_ybd) AND b.mb_pno = @p_rbh_pno
GROUP BY c.mc_ppl, b.mb_ID, b.mb_ybd, b.mb_pno, b.mb_matter, m.cma_desc, b.mb_ref_no, b.mb_date
ORDER BY b.mb_date, b.mb_ID;

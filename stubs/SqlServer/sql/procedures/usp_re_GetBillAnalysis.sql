-- Stand-in for the database procedure: the bills of author p_res_no raised in periods p_nof to p_not of the financial
-- year beginning p_ybd: the billing entries (Bill_History, types starting with B) of those periods (mb_ybd, mb_pno) on
-- the matters they are responsible for (cma_ppl), by date, with the matter's description and the fees and
-- disbursements (Cost_History type D) that each bill charged.
-- @p_res_no varchar
-- @p_ybd datetime
-- @p_nof int
-- @p_not int
SELECT b.mb_ref_no, b.mb_date, b.mb_matter, m.cma_desc, b.mb_tr_type, b.mb_amount,
  ifnull((SELECT sum(c.mc_amount) FROM Cost_History c WHERE c.mc_matter = b.mb_matter AND c.mc_binv = b.mb_ref_no
    AND c.mc_bill_flag = 'B' AND ifnull(c.mc_tr_type, '') <> 'D'), 0) AS fees,
  ifnull((SELECT sum(c.mc_amount) FROM Cost_History c WHERE c.mc_matter = b.mb_matter AND c.mc_binv = b.mb_ref_no
    AND c.mc_bill_flag = 'B' AND c.mc_tr_type = 'D'), 0) AS disbursements
FROM Bill_History b JOIN Matter m ON m.cma_matter = b.mb_matter
WHERE m.cma_ppl = @p_res_no AND b.mb_tr_type LIKE 'B%'
  AND date(b.mb_ybd) = date(@p_ybd) AND b.mb_pno BETWEEN @p_nof AND @p_not
ORDER BY b.mb_date, b.mb_ID;

-- Stand-in for the database procedure: one anticipated disbursement (a matter cost of type 'AD'), paid or not,
-- with its matter, supplier and the amount outstanding.
-- @p_mc_id int
SELECT mc.mc_ID, mc.mc_matter, m.cma_desc, mc.mc_date, mc.mc_person_no, c.cm_name, mc.mc_exp_type, mc.mc_nar, mc.mc_ref_no,
  mc.mc_amount, ifnull(mc.mc_reduce_amt, 0) AS mc_reduce_amt, mc.mc_amount - ifnull(mc.mc_reduce_amt, 0) AS mc_outstanding,
  mc.mc_gst_paid, mc.mc_act_date, mc.mc_act_user
FROM Cost_History mc LEFT JOIN Matter m ON m.cma_matter = mc.mc_matter LEFT JOIN Client c ON c.cm_client_no = mc.mc_person_no
WHERE mc.mc_tr_type = 'AD' AND mc.mc_ID = @p_mc_id;

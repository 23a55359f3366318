-- Stand-in for the database procedure: the draft bill of a matter with what it would bill - the matter's unbilled
-- fees (cost types other than D and AD) up to the draft's fee date and disbursements (D) up to its disbursement
-- date, with their GST - and the trust money the matter holds.
-- @p_mdb_matter int
SELECT d.*, m.cma_desc AS wt_matter_desc, m.cma_client AS wt_client,
  (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = d.mdb_matter_no AND mc_tr_type NOT IN ('D', 'AD') AND ifnull(mc_bill_flag, '') = '' AND mc_date <= d.mdb_date) AS wt_unbilled_fees,
  (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = d.mdb_matter_no AND mc_tr_type = 'D' AND ifnull(mc_bill_flag, '') = '' AND mc_date <= d.mdb_date_disb) AS wt_unbilled_disbursements,
  (SELECT ifnull(sum(mc_gst_billed), 0) FROM Cost_History WHERE mc_matter = d.mdb_matter_no AND mc_tr_type <> 'AD' AND ifnull(mc_bill_flag, '') = ''
     AND mc_date <= CASE WHEN mc_tr_type = 'D' THEN d.mdb_date_disb ELSE d.mdb_date END) AS wt_unbilled_gst,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = d.mdb_matter_no) AS wt_trust_balance
FROM DraftBill d JOIN Matter m ON m.cma_matter = d.mdb_matter_no
WHERE d.mdb_matter_no = @p_mdb_matter;

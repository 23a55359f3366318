-- Stand-in for the database procedure: the trust requisitions a user made, by date required, at most p_max_records,
-- with the matter's trust balance (cmac_trt_tot), its bills owing (cmac_bar_os), the payee's bank account and the
-- status ('Outstanding' or 'Paid'); w_status 'P...' takes the paid ones, 'O...' the outstanding, '' or 'A' all.
-- @p_tr_ins_usr varchar
-- @w_status varchar
-- @p_max_records int
SELECT r.tr_voucher_no, r.tr_abn_no, r.tr_act_date, r.tr_act_user, r.tr_amount, r.tr_bank_no, r.tr_date_required, r.tr_db_analysis,
  r.tr_db_particulars, r.tr_db_reference, r.tr_details, r.tr_disb_code, r.tr_fund_no, r.tr_gst, r.tr_ins_date, r.tr_ins_usr, r.tr_instructions,
  r.tr_matter_no, r.tr_media, r.tr_min, r.tr_pay_date, r.tr_pay_usr, r.tr_payee, r.tr_person_id, r.tr_reduce_mc_id, r.tr_reduce_to, r.tr_ref_no,
  r.tr_tax_file_no, r.tr_type,
  (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = r.tr_matter_no) AS cmac_trt_tot,
  (SELECT ifnull(sum(moi_balance), 0) FROM OpenItem WHERE moi_matter = r.tr_matter_no AND moi_balance > 0) AS cmac_bar_os,
  trim(ifnull(c.cm_db_name, '') || ' ' || ifnull(c.cm_db_bank, '') || ' ' || ifnull(c.cm_db_br, '') || ' ' || ifnull(c.cm_db_acct, '')) AS wt_bank_details,
  CASE WHEN r.tr_pay_date IS NULL THEN 'Outstanding' ELSE 'Paid' END AS wt_status
FROM Requisition r LEFT JOIN Client c ON c.cm_client_no = r.tr_person_id
WHERE r.tr_ins_usr = @p_tr_ins_usr AND (ifnull(@w_status, '') IN ('', 'A', 'All') OR (upper(substr(@w_status, 1, 1)) = 'P') = (r.tr_pay_date IS NOT NULL))
ORDER BY r.tr_date_required, r.tr_voucher_no LIMIT @p_max_records;

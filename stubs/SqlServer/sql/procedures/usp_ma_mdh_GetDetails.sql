-- Stand-in for the database procedure: a debt collection matter: p_flag 1 its transactions (DebtHistory),
-- p_flag 0 the matter with its debtor (party DEBTOR), the debt outstanding (the debt, fees and other charges
-- less payments 'P'), the interest outstanding ('I') and the legal debt (both with the collection fees). One
-- result set with the columns of both (the caller fills one table from the first), the other's empty.
-- @p_matter int
-- @p_flag int
SELECT
  h.mdh_id, h.mdh_act_date, h.mdh_act_user, h.mdh_amount, h.mdh_audit_no, h.mdh_collection_fees, h.mdh_date,
  h.mdh_details, h.mdh_matter, h.mdh_pno, h.mdh_ref_no, h.mdh_type, h.mdh_ybd, NULL AS cma_matter, NULL AS cma_desc,
  NULL AS cma_client, NULL AS cma_dd_date, NULL AS cma_dd_notice_date, NULL AS cma_est_fee, NULL AS cma_chg_type,
  NULL AS cma_work_typ, NULL AS cma_orig_deb, NULL AS cma_commission, NULL AS cma_install_amt,
  NULL AS cma_dd_repayments, NULL AS cma_dd_payment_remarks, NULL AS cma_client_ref, NULL AS cma_status,
  NULL AS cma_master, NULL AS cma_dd_mop, NULL AS cma_dd_int_type, NULL AS cma_dd_freq, NULL AS cma_dd_last_pay_date,
  NULL AS Debtor_Id, NULL AS Debtor_Name, NULL AS cmac_os_deb, NULL AS cmac_os_interest, NULL AS Legal_Debt
FROM DebtHistory h WHERE @p_flag = 1 AND h.mdh_matter = @p_matter
UNION ALL
SELECT
  NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL,
  m.cma_matter,
  m.cma_desc,
  m.cma_client,
  m.cma_dd_date,
  m.cma_dd_notice_date,
  m.cma_est_fee,
  m.cma_chg_type,
  m.cma_work_typ,
  m.cma_orig_deb,
  m.cma_commission,
  m.cma_install_amt,
  m.cma_dd_repayments,
  m.cma_dd_payment_remarks,
  m.cma_client_ref,
  m.cma_status,
  m.cma_master,
  m.cma_dd_mop,
  m.cma_dd_int_type,
  m.cma_dd_freq,
  m.cma_dd_last_pay_date,
  p.cmp_person,
  c.cm_name,
  (SELECT ifnull(sum(CASE mdh_type WHEN 'P' THEN -mdh_amount WHEN 'I' THEN 0 ELSE mdh_amount END), 0) FROM DebtHistory WHERE mdh_matter = m.cma_matter),
  (SELECT ifnull(sum(CASE mdh_type WHEN 'I' THEN mdh_amount ELSE 0 END), 0) FROM DebtHistory WHERE mdh_matter = m.cma_matter),
  (SELECT ifnull(sum(CASE mdh_type WHEN 'P' THEN -mdh_amount ELSE mdh_amount END) + sum(ifnull(mdh_collection_fees, 0)), 0)
   FROM DebtHistory WHERE mdh_matter = m.cma_matter)
FROM Matter m
LEFT JOIN VMatterParty1 p ON p.cmp_ID = (SELECT min(cmp_ID) FROM VMatterParty1 WHERE cmp_matter = m.cma_matter AND cmp_type = 'DEBTOR')
LEFT JOIN Client c ON c.cm_client_no = p.cmp_person
WHERE @p_flag = 0 AND m.cma_matter = @p_matter
ORDER BY 7, 1;

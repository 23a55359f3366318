-- Stand-in for the database procedure: the trust investments of a matter, with the amount invested, at most
-- p_max_records.
-- @p_cmi_matter int
-- @p_max_records int
SELECT i.cmi_acct_nam, i.cmi_acct_no, i.cmi_act_date, i.cmi_act_usr, i.cmi_bank, i.cmi_date_inv, i.cmi_details, i.cmi_id, i.cmi_int_rate,
  i.cmi_mat_date, i.cmi_matter, i.cmi_min, i.cmi_other_investor, i.cmi_pay_acc_nam, i.cmi_pay_acc_no, i.cmi_pay_type, i.cmi_person, i.cmi_tax_no,
  i.cmi_tax_no2, i.cmi_type, ifnull(i.cmic_amount, 0) AS cmic_amount, m.cma_desc, c.cm_name AS invested_with
FROM Investments i LEFT JOIN Matter m ON m.cma_matter = i.cmi_matter LEFT JOIN Client c ON c.cm_client_no = i.cmi_person
WHERE i.cmi_matter = @p_cmi_matter
ORDER BY i.cmi_min LIMIT @p_max_records;

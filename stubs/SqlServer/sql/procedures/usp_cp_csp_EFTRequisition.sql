-- Stand-in for the database procedure: the data of an EFT payment requisition: the bank's vouchers listed by number
-- (p_csp_vouchers) or by id (p_csp_ids), comma separated, with the payee's bank account.
-- @p_csp_bank_no varchar
-- @p_csp_vouchers varchar
-- @p_csp_ids varchar
SELECT v.csp_bank_no AS bank_no, b.bk_name AS bank_name, v.csp_voucher AS voucher, v.csp_client AS client,
  coalesce(nullif(v.csp_payee, ''), c.cm_name, v.csp_client) AS payee, c.cm_db_name AS account_name, c.cm_db_bank AS account_bank,
  c.cm_db_br AS account_branch, c.cm_db_acct AS account_no, v.csp_amount AS amount, v.csp_due_dat AS due_date,
  v.csp_details AS details, coalesce(nullif(v.csp_reference, ''), v.csp_ref_no) AS reference
FROM Voucher v LEFT JOIN Bank b ON b.bk_bank = v.csp_bank_no LEFT JOIN Client c ON c.cm_client_no = v.csp_client
WHERE v.csp_bank_no = @p_csp_bank_no
  AND (',' || replace(ifnull(@p_csp_vouchers, ''), ' ', '') || ',' LIKE '%,' || v.csp_voucher || ',%'
       OR ',' || replace(ifnull(@p_csp_ids, ''), ' ', '') || ',' LIKE '%,' || v.csp_id || ',%')
ORDER BY v.csp_voucher;

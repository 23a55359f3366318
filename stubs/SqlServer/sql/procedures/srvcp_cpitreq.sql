-- Stand-in for the database procedure: the print data of the listed trust requisitions (voucher numbers, comma
-- separated), with the matter, its trust balance and the payee's bank account.
-- @w_list varchar
SELECT r.tr_voucher_no AS requisition, r.tr_type AS type, r.tr_date_required AS date_required, r.tr_matter_no AS matter, m.cma_desc AS matter_desc,
  r.tr_payee AS payee, r.tr_amount AS amount, r.tr_gst AS gst, r.tr_details AS details, r.tr_instructions AS instructions, r.tr_ins_usr AS requisitioner,
  (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = r.tr_matter_no) AS trust_balance,
  trim(ifnull(c.cm_db_name, '') || ' ' || ifnull(c.cm_db_bank, '') || ' ' || ifnull(c.cm_db_br, '') || ' ' || ifnull(c.cm_db_acct, '')) AS bank_details
FROM Requisition r LEFT JOIN Matter m ON m.cma_matter = r.tr_matter_no LEFT JOIN Client c ON c.cm_client_no = r.tr_person_id
WHERE ',' || replace(@w_list, ' ', '') || ',' LIKE '%,' || r.tr_voucher_no || ',%' ORDER BY r.tr_voucher_no;

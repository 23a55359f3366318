-- Stand-in for the database procedure: prints the listed receipts of a bank (their ids, comma separated): those
-- without a printed receipt number get the next ones from w_first_receipt_no on, in transaction order, and all are
-- marked printed. Returns one line per allocation.
-- @w_action varchar
-- @w_bank_no varchar
-- @w_receipt_list varchar
-- @w_first_receipt_no int
-- @w_office varchar
-- @w_login_user varchar
CREATE TEMP TABLE IF NOT EXISTS printing (csr_id int, prec_no int);
DELETE FROM temp.printing;
INSERT INTO temp.printing
SELECT csr_id, @w_first_receipt_no - 1 + row_number() OVER (ORDER BY csr_rec_no) FROM Receipt
WHERE csr_bank_no = @w_bank_no AND ',' || replace(@w_receipt_list, ' ', '') || ',' LIKE '%,' || csr_id || ',%' AND ifnull(csr_prec_no, 0) = 0;
UPDATE Receipt SET csr_prec_no = (SELECT prec_no FROM temp.printing p WHERE p.csr_id = Receipt.csr_id) WHERE csr_id IN (SELECT csr_id FROM temp.printing);
UPDATE Receipt SET csr_rpf = 'Y' WHERE csr_bank_no = @w_bank_no AND ',' || replace(@w_receipt_list, ' ', '') || ',' LIKE '%,' || csr_id || ',%';
SELECT r.csr_bank_no AS bank_no, b.bk_name AS bank_name, r.csr_rec_no AS transaction_no, r.csr_prec_no AS receipt_no, r.csr_date AS date,
  r.csr_client AS client, coalesce(nullif(r.csr_recd_fr, ''), c.cm_name) AS received_from, r.csr_media AS media, r.csr_drawer AS drawer,
  r.csr_amount AS amount, a.cstd_matter AS matter, a.cstd_details AS details, a.cstd_amount AS allocated, a.cstd_apply_inv AS bill
FROM Receipt r LEFT JOIN Bank b ON b.bk_bank = r.csr_bank_no LEFT JOIN Client c ON c.cm_client_no = r.csr_client
LEFT JOIN Receipt_Allocations a ON a.cstd_bank_no = r.csr_bank_no AND a.cstd_rec_no = r.csr_rec_no
WHERE r.csr_bank_no = @w_bank_no AND ',' || replace(@w_receipt_list, ' ', '') || ',' LIKE '%,' || r.csr_id || ',%'
ORDER BY r.csr_rec_no, a.cstd_ID;

-- Stand-in for the database procedure: the print data of a bank's receipt (w_ref_no, its transaction number): the
-- receipt and one line per allocation, marked 'COPY' when w_copy is; the original's print marks it printed.
-- @w_bank_no varchar
-- @w_ref_no int
-- @w_copy varchar
-- @w_login_user varchar
-- @w_action varchar
UPDATE Receipt SET csr_rpf = 'Y' WHERE csr_bank_no = @w_bank_no AND csr_rec_no = @w_ref_no AND ifnull(@w_copy, '') <> 'COPY';
SELECT r.csr_bank_no AS bank_no, b.bk_name AS bank_name, r.csr_rec_no AS transaction_no, r.csr_prec_no AS receipt_no, r.csr_date AS date,
  r.csr_client AS client, coalesce(nullif(r.csr_recd_fr, ''), c.cm_name) AS received_from, r.csr_media AS media, r.csr_drawer AS drawer,
  r.csr_amount AS amount, a.cstd_matter AS matter, a.cstd_details AS details, a.cstd_amount AS allocated, a.cstd_apply_inv AS bill, ifnull(@w_copy, '') AS copy
FROM Receipt r LEFT JOIN Bank b ON b.bk_bank = r.csr_bank_no LEFT JOIN Client c ON c.cm_client_no = r.csr_client
LEFT JOIN Receipt_Allocations a ON a.cstd_bank_no = r.csr_bank_no AND a.cstd_rec_no = r.csr_rec_no
WHERE r.csr_bank_no = @w_bank_no AND r.csr_rec_no = @w_ref_no ORDER BY a.cstd_ID;

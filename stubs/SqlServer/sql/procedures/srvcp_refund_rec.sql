-- Stand-in for the database procedure: what a refund of a receipt to a matter would pay: the bank's receipt with
-- printed number w_prec_no (error 50000 when it has nothing allocated to the matter) gives the client and payee, and
-- its amount allocated to the matter as fees (w_f); disbursements, GST and interest are 0. Also the bank's name and
-- the last cheque number it used (w_chq_no), and whether cheques need verifying (w_verify_chq 'Y' for a trust bank).
-- @w_matter int
-- @w_bank_no varchar
-- @w_prec_no int
-- @w_payc_client varchar OUTPUT
-- @w_payc_payee varchar OUTPUT
-- @w_i money OUTPUT
-- @w_d money OUTPUT
-- @w_f money OUTPUT
-- @w_g money OUTPUT
-- @w_bank_name varchar OUTPUT
-- @w_chq_no int OUTPUT
-- @w_gl_acct varchar OUTPUT
-- @w_verify_chq varchar OUTPUT
SELECT 'Receipt ' || @w_prec_no || ' of bank ' || ifnull(@w_bank_no, '') || ' paid nothing to matter ' || @w_matter || '.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Receipt r JOIN Receipt_Allocations a ON a.cstd_bank_no = r.csr_bank_no AND a.cstd_rec_no = r.csr_rec_no
  WHERE r.csr_bank_no = @w_bank_no AND r.csr_prec_no = @w_prec_no AND a.cstd_matter = @w_matter);
SELECT r.csr_client AS "@w_payc_client", coalesce(nullif(r.csr_recd_fr, ''), c.cm_name) AS "@w_payc_payee",
  (SELECT sum(a.cstd_amount) FROM Receipt_Allocations a WHERE a.cstd_bank_no = r.csr_bank_no AND a.cstd_rec_no = r.csr_rec_no AND a.cstd_matter = @w_matter) AS "@w_f",
  0 AS "@w_d", 0 AS "@w_g", 0 AS "@w_i", b.bk_name AS "@w_bank_name",
  ifnull((SELECT nn_last FROM sys_NextNumbers WHERE nn_application = 'CQ' || r.csr_bank_no), 0) AS "@w_chq_no",
  '' AS "@w_gl_acct", CASE WHEN b.bk_type = 1 THEN 'Y' ELSE 'N' END AS "@w_verify_chq"
FROM Receipt r JOIN Bank b ON b.bk_bank = r.csr_bank_no LEFT JOIN Client c ON c.cm_client_no = r.csr_client
WHERE r.csr_bank_no = @w_bank_no AND r.csr_prec_no = @w_prec_no;

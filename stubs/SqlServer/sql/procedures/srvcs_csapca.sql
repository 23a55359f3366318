-- Stand-in for the database procedure: the direct debit file of a bank's run: one line per receipt (the payer's bank
-- account, the amount, the receipt as reference), then the file's total. A run is generated once (its receipts are
-- marked processed); again only with w_regenerate 'Y'. Error 50000 for a run without receipts.
-- @w_bank_no varchar
-- @w_proc_date datetime
-- @w_db_run int
-- @w_login_user varchar
-- @w_regenerate varchar
SELECT 'Direct debit run ' || @w_db_run || ' of bank ' || ifnull(@w_bank_no, '') || ' has no receipts.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_db_run = @w_db_run);
SELECT 'Direct debit run ' || @w_db_run || ' has already been generated.' AS "@error"
WHERE @w_regenerate <> 'Y' AND EXISTS (SELECT 1 FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_db_run = @w_db_run AND csr_proc = 'Y');
UPDATE Receipt SET csr_proc = 'Y' WHERE csr_bank_no = @w_bank_no AND csr_db_run = @w_db_run;
SELECT r.csr_rec_no AS receipt, r.csr_client AS client, c.cm_db_name AS account_name, c.cm_db_bank AS account_bank, c.cm_db_br AS account_branch,
  c.cm_db_acct AS account_no, r.csr_amount AS amount, CAST(r.csr_rec_no AS text) AS reference
FROM Receipt r LEFT JOIN Client c ON c.cm_client_no = r.csr_client
WHERE r.csr_bank_no = @w_bank_no AND r.csr_db_run = @w_db_run ORDER BY r.csr_rec_no;
SELECT @w_db_run AS run_no, @w_bank_no AS bank_no, @w_proc_date AS proc_date, count(*) AS debits, ifnull(sum(csr_amount), 0) AS total
FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_db_run = @w_db_run;

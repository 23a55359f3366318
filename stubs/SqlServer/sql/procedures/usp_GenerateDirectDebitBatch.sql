-- Stand-in for the database procedure: puts the listed receipts (their ids, comma separated) that are collected by
-- direct debit (media 'D'), not reversed and not yet in a run, into a new direct debit run of their bank (w_bank_no,
-- or the bank of the first of them when empty): the bank's next run number (sequence 'DB' and the bank) in
-- w_run_number,
-- the count in w_records_processed. Error 50000 when none of them can go in a run.
-- @w_receipt_list varchar
-- @w_bank_no varchar OUTPUT
-- @w_login_user varchar
-- @w_run_number int OUTPUT
-- @w_records_processed int OUTPUT
CREATE TEMP TABLE IF NOT EXISTS debiting (csr_id int);
DELETE FROM temp.debiting;
SELECT csr_bank_no AS "@w_bank_no" FROM Receipt
WHERE ifnull(@w_bank_no, '') = '' AND ',' || replace(@w_receipt_list, ' ', '') || ',' LIKE '%,' || csr_id || ',%'
  AND csr_media = 'D' AND csr_reversed <> 'Y' AND csr_db_run IS NULL ORDER BY csr_id LIMIT 1;
INSERT INTO temp.debiting SELECT csr_id FROM Receipt
WHERE csr_bank_no = @w_bank_no AND ',' || replace(@w_receipt_list, ' ', '') || ',' LIKE '%,' || csr_id || ',%'
  AND csr_media = 'D' AND csr_reversed <> 'Y' AND csr_db_run IS NULL;
SELECT 'None of the receipts can be collected by direct debit.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM temp.debiting);
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('DB' || @w_bank_no, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'DB' || @w_bank_no;
SELECT nn_last AS "@w_run_number", (SELECT count(*) FROM temp.debiting) AS "@w_records_processed"
FROM sys_NextNumbers WHERE nn_application = 'DB' || @w_bank_no;
UPDATE Receipt SET csr_db_run = @w_run_number, csr_act_usr = @w_login_user, csr_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE csr_id IN (SELECT csr_id FROM temp.debiting);

-- Stand-in for the database procedure: reconciles cash book items (p_bank_rec_ids, e.g. '4,5') with bank statement items
-- (p_bank_statement_ids) whose amounts add up to theirs, under one new reconciliation number ('BR' of
-- sys_NextNumbers). Error 50000 when the totals differ or an item is unknown or already reconciled.
-- @p_bank_rec_ids varchar
-- @p_bank_statement_ids varchar
-- @p_reconciliation_reference varchar
-- @p_login_user varchar
SELECT count(*) AS "@glb_count", ifnull(sum(glb_amount), 0) AS "@glb_total", count(glb_rec_no) AS "@glb_done" FROM gl_bank_rec
WHERE instr(',' || ifnull(@p_bank_rec_ids, '') || ',', ',' || glb_id || ',') > 0;
SELECT count(*) AS "@bsit_count", ifnull(sum(bsit_amount), 0) AS "@bsit_total", count(bsit_rec_no) AS "@bsit_done" FROM GL_Bank_Statement_Item
WHERE instr(',' || ifnull(@p_bank_statement_ids, '') || ',', ',' || bsit_id || ',') > 0;
SELECT 'An item to reconcile does not exist.' AS "@error"
WHERE @glb_count <> length(ifnull(@p_bank_rec_ids, '')) - length(replace(ifnull(@p_bank_rec_ids, ''), ',', '')) + (ifnull(@p_bank_rec_ids, '') <> '')
   OR @bsit_count <> length(ifnull(@p_bank_statement_ids, '')) - length(replace(ifnull(@p_bank_statement_ids, ''), ',', '')) + (ifnull(@p_bank_statement_ids, '') <> '');
SELECT 'An item has already been reconciled.' AS "@error" WHERE @glb_done + @bsit_done > 0;
SELECT 'The items do not balance: cash book ' || round(@glb_total, 2) || ', statement ' || round(@bsit_total, 2) || '.' AS "@error"
WHERE round(@glb_total, 2) <> round(@bsit_total, 2);
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('BR', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'BR';
SELECT nn_last AS "@rec_no" FROM sys_NextNumbers WHERE nn_application = 'BR';
UPDATE gl_bank_rec SET glb_rec_flag = 'Y', glb_rec_no = @rec_no, glb_rec_ref = ifnull(nullif(@p_reconciliation_reference, ''), glb_rec_ref),
  glb_rec_date = datetime('now', 'localtime'), glb_rec_user = @p_login_user
WHERE instr(',' || ifnull(@p_bank_rec_ids, '') || ',', ',' || glb_id || ',') > 0;
UPDATE GL_Bank_Statement_Item SET bsit_flag = 'R', bsit_rec_no = @rec_no, bsit_rec_by = @p_login_user,
  bsit_rec_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE instr(',' || ifnull(@p_bank_statement_ids, '') || ',', ',' || bsit_id || ',') > 0;

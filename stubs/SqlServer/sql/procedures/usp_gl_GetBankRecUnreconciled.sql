-- Stand-in for the database procedure: a bank's statement items, then its cash book items, that are unreconciled or
-- were reconciled in the last p_days_reconciled days.
-- @p_bank varchar
-- @p_days_reconciled int
SELECT i.*, 'N' AS w_duplicate_item, 'Y' AS w_import_item FROM GL_Bank_Statement_Item i JOIN GL_Bank_Statement_Head h ON h.bshd_id = i.bsit_head_id
WHERE h.bshd_bank_no = @p_bank AND (i.bsit_rec_no IS NULL
  OR julianday(date('now', 'localtime')) - julianday(date(i.bsit_rec_date)) < ifnull(@p_days_reconciled, 0))
ORDER BY i.bsit_transaction_date, i.bsit_id;
SELECT * FROM gl_bank_rec WHERE glb_bk_code = @p_bank AND (glb_rec_flag = 'N'
  OR julianday(date('now', 'localtime')) - julianday(date(glb_rec_date)) < ifnull(@p_days_reconciled, 0))
ORDER BY glb_date, glb_id;

-- Stand-in for the database procedure: adds an imported bank statement's header for a bank (error 50000 for an unknown
-- bank) and returns its id.
-- @p_action varchar
-- @p_bshd_act_date datetime
-- @p_bshd_act_user varchar
-- @p_bshd_bank_no varchar
-- @p_bshd_comment varchar
-- @p_bshd_filename varchar
-- @p_bshd_id int OUTPUT
-- @p_bshd_import_date datetime
-- @p_bshd_statement_date datetime
SELECT 'Bank ' || ifnull(@p_bshd_bank_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @p_bshd_bank_no);
INSERT INTO GL_Bank_Statement_Head (bshd_act_date, bshd_act_user, bshd_bank_no, bshd_comment, bshd_filename, bshd_import_date, bshd_statement_date)
SELECT @p_bshd_act_date, @p_bshd_act_user, @p_bshd_bank_no, @p_bshd_comment, @p_bshd_filename, @p_bshd_import_date, @p_bshd_statement_date
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_bshd_id" WHERE @p_action = 'Add';

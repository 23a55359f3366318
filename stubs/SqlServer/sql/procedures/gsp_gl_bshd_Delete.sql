-- Stand-in for the database procedure: deletes an imported bank statement with its items if its action date is still
-- the one read; a statement with a reconciled item stays (error 50000).
-- @p_action varchar
-- @p_bshd_act_date datetime
-- @p_bshd_act_user varchar
-- @p_bshd_id int
SELECT 'The bank statement was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM GL_Bank_Statement_Head WHERE bshd_id = @p_bshd_id AND bshd_act_date = @p_bshd_act_date);
SELECT 'The bank statement has reconciled items and cannot be deleted.' AS "@error"
WHERE EXISTS (SELECT 1 FROM GL_Bank_Statement_Item WHERE bsit_head_id = @p_bshd_id AND bsit_rec_no IS NOT NULL);
DELETE FROM GL_Bank_Statement_Item WHERE bsit_head_id = @p_bshd_id;
DELETE FROM GL_Bank_Statement_Head WHERE bshd_id = @p_bshd_id;

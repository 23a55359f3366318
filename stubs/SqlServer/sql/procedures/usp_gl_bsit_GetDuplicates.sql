-- Stand-in for the database procedure: the statement items of a bank with the date, amount and description given.
-- @p_bank varchar
-- @p_transaction_date datetime
-- @p_amount decimal
-- @p_description varchar
SELECT i.*, 'Y' AS w_duplicate_item, 'N' AS w_import_item FROM GL_Bank_Statement_Item i JOIN GL_Bank_Statement_Head h ON h.bshd_id = i.bsit_head_id
WHERE h.bshd_bank_no = @p_bank AND date(i.bsit_transaction_date) = date(@p_transaction_date) AND round(i.bsit_amount, 2) = round(@p_amount, 2)
  AND ifnull(i.bsit_description, '') = ifnull(@p_description, '')
ORDER BY i.bsit_id;

-- Stand-in for the database procedure: one bank statement item (w_duplicate_item 'N', w_import_item 'Y', as saved).
-- @p_bsit_id int
SELECT i.*, 'N' AS w_duplicate_item, 'Y' AS w_import_item FROM GL_Bank_Statement_Item i WHERE i.bsit_id = @p_bsit_id;

-- Stand-in for the database procedure: a bank statement item with its statement's header, itself, and the cash book
-- items it was reconciled with.
-- @p_bsit_id int
SELECT h.* FROM GL_Bank_Statement_Head h JOIN GL_Bank_Statement_Item i ON i.bsit_head_id = h.bshd_id WHERE i.bsit_id = @p_bsit_id;
SELECT i.*, 'N' AS w_duplicate_item, 'Y' AS w_import_item FROM GL_Bank_Statement_Item i WHERE i.bsit_id = @p_bsit_id;
SELECT b.* FROM gl_bank_rec b JOIN GL_Bank_Statement_Item i ON i.bsit_rec_no = b.glb_rec_no WHERE i.bsit_id = @p_bsit_id ORDER BY b.glb_id;

-- Stand-in for the database procedure: undoes the reconciliation that a statement item (p_bsit_id) or a cash book item
-- (p_glb_id) belongs to; returns the statement items' ids, then the cash book items' ids it released.
-- @p_bsit_id int
-- @p_glb_id int
-- @p_login_user varchar
SELECT coalesce((SELECT bsit_rec_no FROM GL_Bank_Statement_Item WHERE bsit_id = @p_bsit_id),
  (SELECT glb_rec_no FROM gl_bank_rec WHERE glb_id = @p_glb_id)) AS "@rec_no";
SELECT 'The item is not reconciled.' AS "@error" WHERE @rec_no IS NULL;
SELECT bsit_id FROM GL_Bank_Statement_Item WHERE bsit_rec_no = @rec_no ORDER BY bsit_id;
SELECT glb_id FROM gl_bank_rec WHERE glb_rec_no = @rec_no ORDER BY glb_id;
UPDATE GL_Bank_Statement_Item SET bsit_flag = '', bsit_rec_no = NULL, bsit_rec_by = NULL, bsit_rec_date = NULL,
  bsit_act_user = @p_login_user WHERE bsit_rec_no = @rec_no;
UPDATE gl_bank_rec SET glb_rec_flag = 'N', glb_rec_no = NULL, glb_rec_date = NULL, glb_rec_user = @p_login_user WHERE glb_rec_no = @rec_no;

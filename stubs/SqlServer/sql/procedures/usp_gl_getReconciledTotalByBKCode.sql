-- Stand-in for the database procedure: the total of a bank's reconciled cash book items.
-- @p_glb_bank_code varchar
SELECT round(sum(glb_amount), 2) AS glb_amount FROM gl_bank_rec WHERE glb_bk_code = @p_glb_bank_code AND glb_rec_flag = 'Y';

-- Stand-in for the database procedure: all cash book items of a bank, in date order.
-- @p_glb_bk_code varchar
SELECT * FROM gl_bank_rec WHERE glb_bk_code = @p_glb_bk_code ORDER BY glb_date, glb_id;

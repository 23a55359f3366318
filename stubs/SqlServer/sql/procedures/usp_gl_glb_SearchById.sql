-- Stand-in for the database procedure: one cash book item.
-- @p_glb_id int
SELECT * FROM gl_bank_rec WHERE glb_id = @p_glb_id;

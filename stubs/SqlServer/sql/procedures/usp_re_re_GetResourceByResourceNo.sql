-- Stand-in for the database procedure: the Resources row of resource number p_re_res_no.
-- @p_re_res_no varchar
SELECT * FROM Resources WHERE re_res_no = @p_re_res_no;

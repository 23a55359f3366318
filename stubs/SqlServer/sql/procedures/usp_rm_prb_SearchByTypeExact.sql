-- Stand-in for the database procedure: the variant of brand p_prb_brand of the template whose type is p_prb_type,
-- as the register's searches return it (no row if the template has no such variant).
-- @p_prb_type varchar
-- @p_prb_brand varchar
SELECT * FROM Precedent_Reg_Search WHERE pre_type = @p_prb_type AND prb_brand = @p_prb_brand;

-- Stand-in for the database procedure: every branded template variant, as the register's searches return it,
-- by type and brand.
SELECT * FROM Precedent_Reg_Search WHERE w_isbranded = 1 ORDER BY pre_type, prb_brand;

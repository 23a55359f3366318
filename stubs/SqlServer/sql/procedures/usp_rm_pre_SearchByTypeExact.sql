-- Stand-in for the database procedure: the template whose type is p_pre_type (no row if unknown).
-- @p_pre_type varchar
SELECT * FROM Precedent_Reg_Search WHERE pre_type = @p_pre_type AND w_isbranded = 0;

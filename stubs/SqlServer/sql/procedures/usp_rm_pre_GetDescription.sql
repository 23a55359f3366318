-- Stand-in for the database procedure: the description of the template of type p_pre_type (no row if unknown).
-- @p_pre_type varchar
SELECT pre_desc FROM Precedent_Reg WHERE pre_type = @p_pre_type;

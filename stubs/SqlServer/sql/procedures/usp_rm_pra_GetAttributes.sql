-- Stand-in for the database procedure: the attributes (merge fields) of the template of type p_pre_type, by id.
-- @p_pre_type varchar
SELECT a.* FROM Precedent_Reg_Attributes a JOIN Precedent_Reg ON pre_ID = pra_pre_id WHERE pre_type = @p_pre_type ORDER BY pra_id;

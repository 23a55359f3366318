-- Stand-in for the database procedure: the clients (parties merged) of the template of type p_pre_type, by id.
-- @p_pre_type varchar
SELECT c.* FROM Precedent_Reg_Client c JOIN Precedent_Reg ON pre_ID = prc_pre_id WHERE pre_type = @p_pre_type ORDER BY prc_id;

-- Stand-in for the database procedure: deletes every attribute of template p_pre_id (an import replacing them).
-- @p_pre_id int
DELETE FROM Precedent_Reg_Attributes WHERE pra_pre_id = @p_pre_id;

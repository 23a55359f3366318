-- Stand-in for the database procedure: deletes one template, with its attributes, clients and branded variants,
-- if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_pre_act_date datetime
-- @p_pre_act_user varchar
-- @p_pre_id int
SELECT 'The document template was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg WHERE pre_ID = @p_pre_id AND pre_act_date = @p_pre_act_date);
DELETE FROM Precedent_Reg_Attributes WHERE pra_pre_id = @p_pre_id;
DELETE FROM Precedent_Reg_Client WHERE prc_pre_id = @p_pre_id;
DELETE FROM Precedent_Reg_Brand WHERE prb_pre_id = @p_pre_id;
DELETE FROM Precedent_Reg WHERE pre_ID = @p_pre_id;

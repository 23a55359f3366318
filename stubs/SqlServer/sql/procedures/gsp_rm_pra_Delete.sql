-- Stand-in for the database procedure: deletes one document template attribute if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_pra_act_date datetime
-- @p_pra_act_user varchar
-- @p_pra_id int
SELECT 'The document template attribute was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg_Attributes WHERE pra_id = @p_pra_id AND pra_act_date = @p_pra_act_date);
DELETE FROM Precedent_Reg_Attributes WHERE pra_id = @p_pra_id;

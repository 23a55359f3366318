-- Stand-in for the database procedure: deletes one document template client (its attributes keep no tie to
-- it) if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_prc_act_date datetime
-- @p_prc_act_user varchar
-- @p_prc_id int
SELECT 'The document template client was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg_Client WHERE prc_id = @p_prc_id AND prc_act_date = @p_prc_act_date);
UPDATE Precedent_Reg_Attributes SET pra_prc_id = NULL WHERE pra_prc_id = @p_prc_id;
DELETE FROM Precedent_Reg_Client WHERE prc_id = @p_prc_id;

-- Stand-in for the database procedure: deletes one branded template variant if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_prb_act_date datetime
-- @p_prb_act_user varchar
-- @p_prb_id int
SELECT 'The branded document template was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg_Brand WHERE prb_id = @p_prb_id AND prb_act_date = @p_prb_act_date);
DELETE FROM Precedent_Reg_Brand WHERE prb_id = @p_prb_id;

-- Stand-in for the database procedure: deletes one charge rate if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_mrc_act_date datetime
-- @p_mrc_act_user varchar
-- @p_mrc_id int
SELECT 'The charge rate was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ChargeRates WHERE mrc_id = @p_mrc_id AND mrc_act_date = @p_mrc_act_date);
DELETE FROM ChargeRates WHERE mrc_id = @p_mrc_id;

-- Stand-in for the database procedure: deletes one client access record if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_ca_act_date datetime
-- @p_ca_act_user varchar
-- @p_ca_id int
SELECT 'The client access record was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client_Access WHERE ca_id = @p_ca_id AND ca_act_date = @p_ca_act_date);
DELETE FROM Client_Access WHERE ca_id = @p_ca_id;

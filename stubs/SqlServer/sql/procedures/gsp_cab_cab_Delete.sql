-- Stand-in for the database procedure: deletes one cabinet with its items if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_cab_act_date datetime
-- @p_cab_act_user varchar
-- @p_cab_id int
SELECT 'The cabinet was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Cabinets WHERE cab_id = @p_cab_id AND cab_act_date = @p_cab_act_date);
DELETE FROM Cabinet_Items WHERE cabi_cab_id = @p_cab_id;
DELETE FROM Cabinets WHERE cab_id = @p_cab_id;

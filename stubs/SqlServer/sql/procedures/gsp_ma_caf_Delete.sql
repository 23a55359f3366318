-- Stand-in for the database procedure: deletes one work attribute if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_caf_act_date datetime
-- @p_caf_act_user varchar
-- @p_caf_id int
SELECT 'The work attribute was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Work_Attribute WHERE caf_ID = @p_caf_id AND caf_act_date = @p_caf_act_date);
DELETE FROM Work_Attribute WHERE caf_ID = @p_caf_id;

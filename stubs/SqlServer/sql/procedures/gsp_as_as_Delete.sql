-- Stand-in for the database procedure: deletes one asset if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_as_act_date datetime
-- @p_as_act_usr varchar
-- @p_as_id int
SELECT 'The asset was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Assets WHERE as_ID = @p_as_id AND as_act_date = @p_as_act_date);
DELETE FROM Assets WHERE as_ID = @p_as_id;

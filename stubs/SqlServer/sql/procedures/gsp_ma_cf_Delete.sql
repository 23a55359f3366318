-- Stand-in for the database procedure: deletes one case plan framework entry if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_cf_act_date datetime
-- @p_cf_act_user varchar
-- @p_cf_id int
SELECT 'The case plan entry was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Framework WHERE cf_id = @p_cf_id AND cf_act_date = @p_cf_act_date);
DELETE FROM Framework WHERE cf_id = @p_cf_id;

-- Stand-in for the database procedure: deletes one cabinet item if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_cabi_act_date datetime
-- @p_cabi_act_user varchar
-- @p_cabi_id int
-- @p_cabi_section varchar
SELECT 'The cabinet item was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Cabinet_Items WHERE cabi_id = @p_cabi_id AND cabi_act_date = @p_cabi_act_date);
DELETE FROM Cabinet_Items WHERE cabi_id = @p_cabi_id;

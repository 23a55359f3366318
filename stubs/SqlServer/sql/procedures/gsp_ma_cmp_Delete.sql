-- Stand-in for the database procedure: deletes one party; given an action date, only if it is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_cmp_act_date datetime
-- @p_cmp_act_usr varchar
-- @p_cmp_id int
SELECT 'The party was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM VMatterParty1 WHERE cmp_ID = @p_cmp_id AND (@p_cmp_act_date IS NULL OR cmp_act_date = @p_cmp_act_date));
DELETE FROM VMatterParty1 WHERE cmp_ID = @p_cmp_id;

-- Stand-in for the database procedure: one matter party by its id.
-- @p_cmp_id int
SELECT * FROM VMatterParty1 WHERE cmp_ID = @p_cmp_id;

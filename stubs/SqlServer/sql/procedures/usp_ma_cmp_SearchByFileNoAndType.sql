-- Stand-in for the database procedure: the parties of a file of one party type.
-- @p_file_no int
-- @p_cmp_type varchar
-- @p_cmp_party_ind varchar
SELECT * FROM VMatterParty1 WHERE cmp_matter = @p_file_no AND cmp_type = @p_cmp_type AND ifnull(cmp_party_ind, 'M') = @p_cmp_party_ind
ORDER BY cmp_ID;

-- Stand-in for the database procedure: the parties of a file that are the given entity.
-- @p_file_no int
-- @p_cmp_party_ind varchar
-- @p_client_no varchar
SELECT * FROM VMatterParty1 WHERE cmp_matter = @p_file_no AND cmp_person = @p_client_no AND ifnull(cmp_party_ind, 'M') = @p_cmp_party_ind
ORDER BY cmp_type, cmp_ID;

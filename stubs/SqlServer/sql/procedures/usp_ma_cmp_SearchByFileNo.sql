-- Stand-in for the database procedure: the parties of a file (cmp_party_ind 'M' a matter, 'D' a deed).
-- @p_file_no int
-- @p_cmp_party_ind varchar
SELECT * FROM VMatterParty1 WHERE cmp_matter = @p_file_no AND ifnull(cmp_party_ind, 'M') = @p_cmp_party_ind ORDER BY cmp_type, cmp_ID;

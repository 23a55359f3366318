-- Stand-in for the database procedure: the matters of an entity - as their client (p_entity_type CLIENT), else as a
-- party (VMatterParty1) - whose description is like p_cma_desc, open, closed or all (p_option, its first letter O,
-- C, else all), that the user may see (its security level in p_sec_levels, or private ('$') to the user as its
-- lawyer or partner) (at most p_max_records; 0 no limit).
-- @p_cma_client varchar
-- @p_cma_desc varchar
-- @p_option varchar
-- @p_entity_type varchar
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_max_records int = 0
SELECT v.* FROM VMatter5 v
WHERE (CASE WHEN @p_entity_type = 'CLIENT' THEN v.cma_client = @p_cma_client
       ELSE EXISTS (SELECT 1 FROM VMatterParty1 p WHERE p.cmp_matter = v.cma_matter AND p.cmp_person = @p_cma_client) END)
  AND v.cma_desc LIKE @p_cma_desc AND (substr(@p_option, 1, 1) NOT IN ('O', 'C') OR (substr(@p_option, 1, 1) = 'C') = (v.cma_date_cl IS NOT NULL)) AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

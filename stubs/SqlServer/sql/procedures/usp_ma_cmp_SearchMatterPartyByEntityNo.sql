-- Stand-in for the database procedure: an entity's parts in matters (PartyDataSet.VMatterParty1) on the matters the
-- user may see (as the matter searches), with the matter's description.
-- @p_entity_no varchar
-- @p_act_user varchar
-- @p_sec_levels varchar
SELECT p.*, v.cma_desc, v.wt_client_name FROM VMatterParty1 p JOIN VMatter5 v ON v.cma_matter = p.cmp_matter
WHERE p.cmp_person = @p_entity_no
  AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY p.cmp_matter, p.cmp_ID;

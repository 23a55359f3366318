-- Stand-in for the database procedure: the matters with a reference of type p_cmrf_type equal to p_cmrf_ref (p_match
-- 'Y') or containing it, open, closed or all (p_option O, C, else all), that the user may see (its security level in
-- p_sec_levels, or private ('$') to the user as its lawyer or partner) (at most p_max_records; 0 no limit).
-- @p_cmrf_type varchar
-- @p_cmrf_ref varchar
-- @p_match varchar
-- @p_option varchar
-- @p_max_records int = 0
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT v.* FROM VMatter5 v
WHERE EXISTS (SELECT 1 FROM MatterReferences r WHERE r.cmrf_matter = v.cma_matter AND r.cmrf_type = @p_cmrf_type
                AND (CASE WHEN @p_match = 'Y' THEN r.cmrf_ref = @p_cmrf_ref ELSE r.cmrf_ref LIKE '%' || @p_cmrf_ref || '%' END))
  AND (substr(@p_option, 1, 1) NOT IN ('O', 'C') OR (substr(@p_option, 1, 1) = 'C') = (v.cma_date_cl IS NOT NULL)) AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: the matters numbered from p_cma_matter up that the user may see (its security
-- level in p_sec_levels, or private ('$') to the user as its lawyer or partner), by number, from the matter search
-- view (at most p_max_records; 0 no limit).
-- @p_cma_matter int
-- @p_max_records int = 0
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT v.* FROM VMatter5 v WHERE v.cma_matter >= @p_cma_matter AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: the matters in p_list (numbers, comma separated) that the user may see (its
-- security level in p_sec_levels, or private ('$') to the user as its lawyer or partner), by number (at most
-- p_max_records; 0 no limit).
-- @p_list varchar
-- @p_max_records int = 0
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT v.* FROM VMatter5 v WHERE dbo.fn_lookup(v.cma_matter, replace(@p_list, ' ', ''), ',') > 0 AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

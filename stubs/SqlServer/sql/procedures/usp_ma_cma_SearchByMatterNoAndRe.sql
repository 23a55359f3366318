-- Stand-in for the database procedure: the matters whose number starts with p_search or whose description holds its
-- words in order, open, closed or all (p_option O, C, else all), that the user may see (its security level in
-- p_sec_levels, or private ('$') to the user as its lawyer or partner) (at most p_max_records; 0 no limit).
-- p_for_omnisearch changes nothing in the rows (the caller fills another table with them).
-- @p_search varchar
-- @p_option varchar
-- @p_max_records int = 0
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_for_omnisearch bit
SELECT v.* FROM VMatter5 v
WHERE (CAST(v.cma_matter AS text) LIKE trim(ifnull(@p_search, '')) || '%' OR v.cma_desc LIKE '%' || replace(trim(ifnull(@p_search, '')), ' ', '%') || '%')
  AND (substr(@p_option, 1, 1) NOT IN ('O', 'C') OR (substr(@p_option, 1, 1) = 'C') = (v.cma_date_cl IS NOT NULL)) AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

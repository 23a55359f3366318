-- Stand-in for the database procedure: the matters (MatterDataSet.Matters) matching each filter given (NULL or empty:
-- any): number, client, lawyer, work type, work unit (p_cma_office); with p_filter_user only those the user may see
-- (not private ('$') to another lawyer or partner), with p_filter_user_cwa only those open to client web access. By
-- number (at most p_max_records; 0 no limit).
-- @p_cma_matter int = NULL
-- @p_cma_client varchar = NULL
-- @p_cma_ppl varchar = NULL
-- @p_cma_work_typ varchar = NULL
-- @p_cma_office varchar = NULL
-- @p_max_records int = 0
-- @p_filter_user varchar = NULL
-- @p_filter_user_cwa varchar = NULL
SELECT v.* FROM VMatter5 v
WHERE (@p_cma_matter IS NULL OR v.cma_matter = @p_cma_matter) AND (ifnull(@p_cma_client, '') = '' OR v.cma_client = @p_cma_client)
  AND (ifnull(@p_cma_ppl, '') = '' OR v.cma_ppl = @p_cma_ppl) AND (ifnull(@p_cma_work_typ, '') = '' OR v.cma_work_typ = @p_cma_work_typ)
  AND (ifnull(@p_cma_office, '') = '' OR v.cma_office = @p_cma_office)
  AND (ifnull(@p_filter_user, '') = '' OR ifnull(v.cma_sec_level, '') <> '$' OR @p_filter_user IN (v.cma_ppl, v.cma_partner))
  AND (ifnull(@p_filter_user_cwa, '') = '' OR v.cma_client_web_access = 'Y')
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

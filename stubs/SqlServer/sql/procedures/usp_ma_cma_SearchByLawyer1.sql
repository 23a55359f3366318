-- Stand-in for the database procedure: a lawyer's matters, open, closed or all (p_status O, C, else all), of a
-- client (empty: any) and with a description containing p_cma_desc (empty: any), that the user may see (its security
-- level in p_sec_levels, or private ('$') to the user as its lawyer or partner) (at most p_max_records; 0 no limit).
-- @p_cma_ppl varchar
-- @p_status varchar
-- @p_cma_client varchar
-- @p_cma_desc varchar
-- @p_max_records int = 0
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT v.* FROM VMatter5 v
WHERE v.cma_ppl = @p_cma_ppl AND (substr(@p_status, 1, 1) NOT IN ('O', 'C') OR (substr(@p_status, 1, 1) = 'C') = (v.cma_date_cl IS NOT NULL)) AND (ifnull(@p_cma_client, '') = '' OR v.cma_client = @p_cma_client)
  AND v.cma_desc LIKE '%' || ifnull(@p_cma_desc, '') || '%' AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

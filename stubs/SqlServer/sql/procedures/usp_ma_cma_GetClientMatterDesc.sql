-- Stand-in for the database procedure: always one value, the matter's description (with p_concat_flag, its
-- number and client name before it), or NULL when the matter does not exist or the user may not see it.
-- @p_cma_matter int
-- @p_concat_flag bit
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT (SELECT CASE WHEN @p_concat_flag = 1 THEN m.cma_matter || ' ' || ifnull(c.cm_name, m.cma_client) || ' - ' || ifnull(m.cma_desc, '') ELSE m.cma_desc END
        FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
        WHERE m.cma_matter = @p_cma_matter
          AND (dbo.fn_lookup(m.cma_sec_level, @p_sec_levels, ',') > 0 OR (m.cma_sec_level = '$' AND (m.cma_ppl = @p_act_user OR m.cma_partner = @p_act_user)))) AS description;

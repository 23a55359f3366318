-- Stand-in for the database procedure: the matters client web user p_username sees that match p_search, by
-- number, at most p_max_records (0 for all): p_search_option MATTER their number, REF the client's reference,
-- else their description (containing p_search); p_open_option O open, C closed, else all.
-- @p_search_option varchar
-- @p_search varchar
-- @p_username varchar
-- @p_open_option varchar
-- @p_max_records int = 0
SELECT cma_matter AS Matter_No, cma_desc AS Description, cma_client AS Client_No, cm_name AS Client, cma_work_typ AS Work_Type, cma_date_op AS Opened, cma_date_cl AS Closed, cma_client_ref AS Client_Ref
FROM CWA_Resource_Matters JOIN Matter ON cma_matter = cw_matter LEFT JOIN Client ON cm_client_no = cma_client
WHERE cw_res_no = @p_username
  AND CASE upper(@p_search_option) WHEN 'MATTER' THEN CAST(cma_matter AS varchar) = trim(@p_search)
        WHEN 'REF' THEN COALESCE(cma_client_ref, '') LIKE '%' || @p_search || '%'
        ELSE COALESCE(cma_desc, '') LIKE '%' || @p_search || '%' END
  AND CASE upper(@p_open_option) WHEN 'O' THEN cma_date_cl IS NULL WHEN 'C' THEN cma_date_cl IS NOT NULL ELSE 1 END
ORDER BY cma_matter LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

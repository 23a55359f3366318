-- Stand-in for the database procedure: the matters client web resource p_re_res_no sees (CWA_Resource_Matters),
-- by number, with their description, client, work type and dates opened and closed.
-- @p_re_res_no varchar
SELECT cma_matter AS Matter_No, cma_desc AS Description, cma_client AS Client_No, cm_name AS Client, cma_work_typ AS Work_Type, cma_date_op AS Opened, cma_date_cl AS Closed
FROM CWA_Resource_Matters JOIN Matter ON cma_matter = cw_matter LEFT JOIN Client ON cm_client_no = cma_client
WHERE cw_res_no = @p_re_res_no ORDER BY cma_matter;

-- Stand-in for the database procedure: the bring-ups of matter p_matter open to client web access that client
-- web resource p_re_res_no sees (none unless it sees the matter), by date; work_date is 9999-01-01 for one
-- without a date.
-- @p_matter int
-- @p_re_res_no varchar
SELECT tdl_limit_date AS work_date, tdl_nxt_task AS work_task, tdl_details AS work_details, tdl_item_no AS work_item_no
FROM To_Do_List WHERE tdl_ref_ind = 'M' AND tdl_ref_no = CAST(@p_matter AS varchar) AND tdl_client_web_access = 'Y' AND tdl_limit_date IS NOT NULL
  AND EXISTS (SELECT 1 FROM CWA_Resource_Matters WHERE cw_res_no = @p_re_res_no AND cw_matter = @p_matter)
UNION ALL
SELECT '9999-01-01 00:00:00.000', tdl_nxt_task, tdl_details, tdl_item_no
FROM To_Do_List WHERE tdl_ref_ind = 'M' AND tdl_ref_no = CAST(@p_matter AS varchar) AND tdl_client_web_access = 'Y' AND tdl_limit_date IS NULL
  AND EXISTS (SELECT 1 FROM CWA_Resource_Matters WHERE cw_res_no = @p_re_res_no AND cw_matter = @p_matter)
ORDER BY work_date, work_item_no;

-- Stand-in for the database procedure: a client web user's summary, in two result sets: the user (resource
-- p_username) with the entity it acts for; and over the matters it sees, how many are open and closed, the
-- bring-ups open to it still to come, and the folios open to it.
-- @p_username varchar
SELECT re_res_no AS User_Id, re_descript AS User_Name, re_client_no AS Entity_No, cm_name AS Entity_Name
FROM Resources LEFT JOIN Client ON cm_client_no = re_client_no WHERE re_res_no = @p_username;
SELECT count(CASE WHEN cma_date_cl IS NULL THEN 1 END) AS Open_Matters, count(cma_date_cl) AS Closed_Matters,
  (SELECT count(*) FROM To_Do_List JOIN CWA_Resource_Matters ON tdl_ref_ind = 'M' AND tdl_ref_no = CAST(cw_matter AS varchar)
   WHERE cw_res_no = @p_username AND tdl_client_web_access = 'Y' AND (tdl_limit_date IS NULL OR tdl_limit_date >= date('now', 'localtime'))) AS Bring_Ups_To_Come,
  (SELECT count(*) FROM Matter_Folios JOIN CWA_Resource_Matters ON mfo_matter = cw_matter
   WHERE cw_res_no = @p_username AND mfo_client_web_access = 'Y') AS Folios
FROM CWA_Resource_Matters JOIN Matter ON cma_matter = cw_matter WHERE cw_res_no = @p_username;

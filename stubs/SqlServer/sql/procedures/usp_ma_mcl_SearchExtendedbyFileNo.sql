-- Stand-in for the database procedure: the whole checklist of a file: every task of every event of its
-- template (srvsys_get_mtm_template), with the event's and task's descriptions and the file's checklist entry
-- for it where there is one (mcl_done 'Y' done).
-- @p_file_ind varchar
-- @p_file_no int
SELECT CASE @p_file_ind WHEN 'Q' THEN (SELECT nce_type FROM NewClient WHERE nce_enq_no = @p_file_no)
       ELSE (SELECT cma_work_typ FROM Matter WHERE cma_matter = @p_file_no) END AS "@template";
SELECT e.mpd_type, e.mpd_event, e.mpd_desc, t.met_task, t.met_desc, t.met_mandatory, t.met_client_web_desc, c.mcl_ID,
  ifnull(c.mcl_done, 'N') AS mcl_done, c.mcl_remarks, c.mcl_client_web_remarks, c.mcl_act_date, c.mcl_act_user
FROM Matter_Events e
JOIN Matter_Event_Tasks t ON t.met_type = e.mpd_type AND t.met_event = e.mpd_event
LEFT JOIN Matter_Check_List c ON c.mcl_file_ind = @p_file_ind AND c.mcl_matter = @p_file_no AND c.mcl_type = e.mpd_type
  AND c.mcl_event = e.mpd_event AND c.mcl_task = t.met_task
WHERE e.mpd_type = @template
ORDER BY e.mpd_event, t.met_task;

-- Stand-in for the database procedure: the workflow of matter p_id for client web access: each event of the
-- matter's template (its work type) with its descriptions, how many tasks it has and how many of them the
-- matter's checklist has done, whether all are done, and the template's description (work types, 'WT').
-- @p_userid varchar
-- @p_id int
CREATE TEMP TABLE IF NOT EXISTS workflow_summary (mpd_type varchar, mpd_event varchar, mpd_desc varchar, mpd_client_web_desc varchar,
  TasksTotal int, TasksActioned int, Actioned bit, Template varchar);
DELETE FROM temp.workflow_summary;
INSERT INTO temp.workflow_summary
SELECT e.mpd_type, e.mpd_event, ifnull(e.mpd_desc, ''), ifnull(e.mpd_client_web_desc, ''), count(t.met_ID), count(c.mcl_ID),
  count(t.met_ID) = count(c.mcl_ID), ifnull((SELECT Par_Descript FROM Parameters WHERE Par_Type = 'WT' AND Par_Code = m.cma_work_typ), m.cma_work_typ)
FROM Matter m
JOIN Matter_Events e ON e.mpd_type = m.cma_work_typ
LEFT JOIN Matter_Event_Tasks t ON t.met_type = e.mpd_type AND t.met_event = e.mpd_event
LEFT JOIN Matter_Check_List c ON c.mcl_file_ind = 'M' AND c.mcl_matter = m.cma_matter AND c.mcl_type = t.met_type
  AND c.mcl_event = t.met_event AND c.mcl_task = t.met_task AND c.mcl_done = 'Y'
WHERE m.cma_matter = @p_id
GROUP BY e.mpd_ID;
SELECT * FROM temp.workflow_summary ORDER BY mpd_event;

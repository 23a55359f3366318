-- Stand-in for the database procedure: the events of a file's template (srvsys_get_mtm_template) none of
-- whose tasks the file's checklist has done.
-- @p_file_ind varchar
-- @p_file_no int
SELECT CASE @p_file_ind WHEN 'Q' THEN (SELECT nce_type FROM NewClient WHERE nce_enq_no = @p_file_no)
       ELSE (SELECT cma_work_typ FROM Matter WHERE cma_matter = @p_file_no) END AS "@template";
SELECT * FROM Matter_Events e WHERE e.mpd_type = @template
  AND NOT EXISTS (SELECT 1 FROM Matter_Check_List c WHERE c.mcl_file_ind = @p_file_ind AND c.mcl_matter = @p_file_no
                  AND c.mcl_type = e.mpd_type AND c.mcl_event = e.mpd_event AND c.mcl_done = 'Y')
ORDER BY e.mpd_event;

-- Stand-in for the database procedure: the saves of a file's checklist entry for a task of an event (event
-- and task empty or null: all), newest first.
-- @p_file_ind varchar
-- @p_file_no int
-- @p_event varchar
-- @p_task varchar
SELECT * FROM Matter_Check_List_His WHERE clh_file_ind = @p_file_ind AND clh_matter = @p_file_no
  AND (ifnull(@p_event, '') = '' OR clh_event = @p_event) AND (ifnull(@p_task, '') = '' OR clh_task = @p_task)
ORDER BY clh_ID DESC;

-- Stand-in for the database procedure: a file's checklist entry for one task of an event of a template.
-- @p_file_ind varchar
-- @p_file_no int
-- @p_mcl_type varchar
-- @p_mcl_event varchar
-- @p_mcl_task varchar
SELECT * FROM Matter_Check_List WHERE mcl_file_ind = @p_file_ind AND mcl_matter = @p_file_no AND mcl_type = @p_mcl_type
  AND mcl_event = @p_mcl_event AND mcl_task = @p_mcl_task;

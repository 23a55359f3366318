-- Stand-in for the database procedure: the checklist of a file ('M' matter, 'Q' enquiry).
-- @p_file_ind varchar
-- @p_file_no int
SELECT * FROM Matter_Check_List WHERE mcl_file_ind = @p_file_ind AND mcl_matter = @p_file_no ORDER BY mcl_type, mcl_event, mcl_task, mcl_ID;

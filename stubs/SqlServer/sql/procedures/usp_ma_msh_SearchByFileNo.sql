-- Stand-in for the database procedure: the status history of a file (p_msh_file_ind 'M' a matter), oldest first.
-- @p_msh_file_ind varchar
-- @p_msh_file_no int
SELECT * FROM Matter_Status_History WHERE msh_file_ind = @p_msh_file_ind AND msh_file_no = @p_msh_file_no
ORDER BY msh_start_date, msh_id;

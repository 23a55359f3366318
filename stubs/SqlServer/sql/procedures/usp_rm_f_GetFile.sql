-- Stand-in for the database procedure: the subject file of a file number (no row for an unknown one).
-- @p_f_file_no int
SELECT * FROM Files WHERE f_File_No = @p_f_file_no;

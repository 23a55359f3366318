-- Stand-in for the database procedure: one subject file (no row for an unknown number).
-- @p_f_File_No int
SELECT * FROM Files WHERE f_File_No = @p_f_File_No;

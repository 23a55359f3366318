-- Stand-in for the database procedure: one missing file record (no row for an unknown id).
-- @p_missing_file_id int
SELECT * FROM Missing_Files WHERE mf_id = @p_missing_file_id;

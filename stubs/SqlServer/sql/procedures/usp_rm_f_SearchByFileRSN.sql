-- Stand-in for the database procedure: subject files whose client reference (f_ext_ref) begins with p_f_ext_ref,
-- of a security level of the caller's (p_sec_levels) or none, by number, at most p_max_records (0: all).
-- @p_f_ext_ref varchar
-- @p_sec_levels varchar
-- @p_max_records int
SELECT * FROM Files WHERE f_ext_ref LIKE @p_f_ext_ref || '%'
  AND (ifnull(f_sec_level, '') = '' OR instr(ifnull(@p_sec_levels, ''), f_sec_level) > 0)
ORDER BY f_File_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

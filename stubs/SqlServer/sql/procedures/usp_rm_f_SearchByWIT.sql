-- Stand-in for the database procedure: subject files whose description holds every word of p_search, of a
-- security level of the caller's (p_sec_levels) or none, by number, at most p_max_records (0: all).
-- @p_search varchar
-- @p_sec_levels varchar
-- @p_max_records int
SELECT * FROM Files WHERE dbo.fn_rm_has_words(f_desc7, @p_search)
  AND (ifnull(f_sec_level, '') = '' OR instr(ifnull(@p_sec_levels, ''), f_sec_level) > 0)
ORDER BY f_File_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

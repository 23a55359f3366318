-- Stand-in for the database procedure: the security level an item (file indicator and number) gives what is filed
-- under it (S subject file, M matter, F folio), NULL when it has none.
-- @p_file_ind varchar
-- @p_file_no varchar
-- @p_sec_level varchar OUTPUT
SELECT nullif(dbo.fn_rm_sec_level(@p_file_ind, @p_file_no), '') AS "@p_sec_level";

-- Stand-in for the database procedure: the number of Word (docx) files waiting for another integrity check (Parameters
-- type 'DX', one a file, its Folios_Storage fs_id as the code) whose records are numbered between the two given and
-- kept on server p_server.
-- @p_starting_storage_id int
-- @p_ending_storage_id int
-- @p_server varchar
SELECT count(*) FROM Parameters p JOIN Folios_Storage f ON f.fs_id = CAST(p.Par_Code AS int)
WHERE p.Par_Type = 'DX' AND f.fs_id BETWEEN @p_starting_storage_id AND @p_ending_storage_id AND f.fs_server = @p_server;

-- Stand-in for the database procedure: how many stored files on server p_server from record p_starting_id on
-- have no size yet.
-- @p_server varchar
-- @p_starting_id int
SELECT count(*) FROM Folios_Storage
WHERE fs_server = @p_server AND fs_id >= @p_starting_id AND fs_file_size IS NULL;

-- Stand-in for the database procedure: how many stored files of type p_storage_type (fs_storage) on server
-- p_server have a record number between the two given.
-- @p_starting_storage_id int
-- @p_ending_storage_id int
-- @p_storage_type varchar
-- @p_server varchar
SELECT count(*) FROM Folios_Storage
WHERE fs_id BETWEEN @p_starting_storage_id AND @p_ending_storage_id AND fs_server = @p_server AND fs_storage = @p_storage_type;

-- Stand-in for the database procedure: the client number of the entity with a file number (no row when none has
-- it).
-- @p_cm_file_no int
SELECT cm_client_no FROM Client WHERE cm_file_no = @p_cm_file_no;

-- Stand-in for the database procedure: the file number (cm_file_no) of an entity, the number its file indicator
-- C goes by (no row for an unknown entity).
-- @p_cm_client_no varchar
SELECT cm_file_no FROM Client WHERE cm_client_no = @p_cm_client_no;

-- Stand-in for the database procedure: one service of a matter by its service number.
-- @p_ms_matter int
-- @p_ms_service_no int
SELECT * FROM MatterServices WHERE ms_matter = @p_ms_matter AND ms_service_no = @p_ms_service_no;

-- Stand-in for the database procedure: the services of a matter, by service number.
-- @p_ms_matter int
SELECT * FROM MatterServices WHERE ms_matter = @p_ms_matter ORDER BY ms_service_no;

-- Stand-in for the database procedure: the next service number of a matter (one after its highest, 1 first).
-- @p_cmac_matter int
SELECT ifnull(max(ms_service_no), 0) + 1 FROM MatterServices WHERE ms_matter = @p_cmac_matter;

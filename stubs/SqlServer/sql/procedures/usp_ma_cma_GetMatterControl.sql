-- Stand-in for the database procedure: the control record of a matter (MatterDataSet.MatterControl).
-- @p_cmac_matter int
SELECT * FROM MatterControl WHERE cmac_matter = @p_cmac_matter;

-- Stand-in for the database procedure: the archive record of a purged matter.
-- @p_cmv_matter int
SELECT * FROM ArchiveMatters WHERE cmv_matter = @p_cmv_matter;

-- Stand-in for the database procedure: the purged matters of an entity.
-- @p_cmv_client varchar
SELECT * FROM ArchiveMatters WHERE cmv_client = @p_cmv_client ORDER BY cmv_matter;

-- Stand-in for the database procedure: deletes the archive record of a purged matter if its action date is
-- still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cmv_act_date datetime
-- @p_cmv_act_usr varchar
-- @p_cmv_matter int
SELECT 'The archived matter was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ArchiveMatters WHERE cmv_matter = @p_cmv_matter AND cmv_act_date = @p_cmv_act_date);
DELETE FROM ArchiveMatters WHERE cmv_matter = @p_cmv_matter;

-- Stand-in for the database procedure: the trust transactions kept for an archived matter, newest first, at most
-- p_max_records.
-- @p_matter int
-- @p_max_records int
SELECT * FROM Trust_History WHERE mt_matter = @p_matter ORDER BY mt_date DESC, mt_ID DESC LIMIT @p_max_records;

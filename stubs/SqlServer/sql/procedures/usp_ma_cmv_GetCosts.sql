-- Stand-in for the database procedure: the cost transactions kept for an archived matter, newest first, at
-- most p_max_records.
-- @p_matter int
-- @p_max_records int
SELECT * FROM Cost_History WHERE mc_matter = @p_matter ORDER BY mc_date DESC, mc_ID DESC LIMIT @p_max_records;

-- Stand-in for the database procedure: a matter's trust transactions dated on or after p_mt_date, oldest first.
-- @p_mt_matter int
-- @p_mt_date datetime
SELECT * FROM Trust_History WHERE mt_matter = @p_mt_matter AND (mt_date IS NULL OR mt_date >= @p_mt_date) ORDER BY mt_date, mt_ID;

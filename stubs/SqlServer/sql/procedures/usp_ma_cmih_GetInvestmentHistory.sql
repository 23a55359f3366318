-- Stand-in for the database procedure: the transactions of one investment of a matter dated on or after
-- p_cmih_date, oldest first.
-- @p_cmih_matter int
-- @p_cmih_min int
-- @p_cmih_date datetime
SELECT * FROM Investment_History
WHERE cmih_matter = @p_cmih_matter AND cmih_min = @p_cmih_min AND cmih_date >= @p_cmih_date
ORDER BY cmih_date, cmih_ID;

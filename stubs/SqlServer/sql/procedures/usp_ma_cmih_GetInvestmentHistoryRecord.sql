-- Stand-in for the database procedure: one investment transaction by its id.
-- @p_cmih_ID int
SELECT * FROM Investment_History WHERE cmih_ID = @p_cmih_ID;

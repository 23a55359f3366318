-- Stand-in for the database procedure: one account of the chart by its id.
-- @p_gl_id int
SELECT * FROM Chart WHERE gl_ID = @p_gl_id;

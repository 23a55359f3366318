-- Stand-in for the database procedure: the issue history of a matter, newest first.
-- @p_mis_matter_no int
SELECT * FROM Matter_Issue_His WHERE mis_matter_no = @p_mis_matter_no ORDER BY mis_ID DESC;

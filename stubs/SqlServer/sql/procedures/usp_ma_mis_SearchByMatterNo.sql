-- Stand-in for the database procedure: the issues of a matter, newest first.
-- @p_mis_matter_no int
SELECT * FROM Matter_Issues WHERE mis_matter_no = @p_mis_matter_no ORDER BY mis_date DESC, mis_issue_no DESC;

-- Stand-in for the database procedure: one matter issue by its number.
-- @p_mis_issue_no int
SELECT * FROM Matter_Issues WHERE mis_issue_no = @p_mis_issue_no;

-- Stand-in for the database procedure: the lines of a standing journal.
-- @p_jrnl_no varchar
SELECT * FROM Standing_Journal_Trans WHERE glsjt_jrnl_no = @p_jrnl_no ORDER BY glsjt_ID;

-- Stand-in for the database procedure: the standing journal of a journal number (no row when there is none).
-- @p_jrnl_no varchar
SELECT glsh_jrnl_no, glsh_nar FROM Standing_Journal WHERE glsh_jrnl_no = @p_jrnl_no;

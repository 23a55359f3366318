-- Stand-in for the database procedure: the user-defined queries whose procedure numbers (qp_proc_no) are in the
-- comma-separated list p_qp_proc_nos.
-- @p_qp_proc_nos varchar
SELECT * FROM UserQuery WHERE instr(',' || replace(@p_qp_proc_nos, ' ', '') || ',', ',' || qp_proc_no || ',') > 0
ORDER BY qp_proc_no, qp_id;

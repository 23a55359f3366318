-- Stand-in for the database procedure: the user-defined queries whose ids are in the comma-separated list p_qp_ids.
-- @p_qp_ids varchar
SELECT * FROM UserQuery WHERE instr(',' || replace(@p_qp_ids, ' ', '') || ',', ',' || qp_id || ',') > 0 ORDER BY qp_id;

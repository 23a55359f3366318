-- Stand-in for the database procedure: the benchmarks of a work type, by code.
-- @p_bh_work_type varchar
SELECT * FROM Bench_Mark_Header WHERE bh_work_type = @p_bh_work_type ORDER BY bh_code;

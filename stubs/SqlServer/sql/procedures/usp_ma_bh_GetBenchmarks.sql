-- Stand-in for the database procedure: all benchmarks, by code.
SELECT * FROM Bench_Mark_Header ORDER BY bh_code;

-- Stand-in for the database procedure: the details (events in sequence) of the benchmark with code p_bd_code.
-- @p_bd_code varchar
SELECT * FROM Bench_Mark_Detail WHERE bd_code = @p_bd_code ORDER BY bd_event_seq, bd_id;

-- Stand-in for the database procedure: one benchmark detail by its id.
-- @p_bd_id int
SELECT * FROM Bench_Mark_Detail WHERE bd_id = @p_bd_id;

-- Stand-in for the database procedure: one benchmark by its id.
-- @p_bh_id int
SELECT * FROM Bench_Mark_Header WHERE bh_id = @p_bh_id;

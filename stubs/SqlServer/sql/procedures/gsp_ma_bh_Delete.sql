-- Stand-in for the database procedure: deletes one benchmark if its action date is still the one read (no date:
-- not compared); error 50000 if not, or if it no longer exists. Its details (by its code) go with it.
-- @p_action varchar
-- @p_bh_act_date datetime
-- @p_bh_act_user varchar
-- @p_bh_id int
SELECT 'The benchmark was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Bench_Mark_Header WHERE bh_id = @p_bh_id AND (@p_bh_act_date IS NULL OR bh_act_date = @p_bh_act_date));
DELETE FROM Bench_Mark_Detail WHERE bd_code = (SELECT bh_code FROM Bench_Mark_Header WHERE bh_id = @p_bh_id);
DELETE FROM Bench_Mark_Header WHERE bh_id = @p_bh_id;

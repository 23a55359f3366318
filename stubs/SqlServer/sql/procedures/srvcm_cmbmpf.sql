-- Stand-in for the database procedure: a matter's progress against its benchmark - the benchmark of its work type
-- (and size, when one has it) - one row an event of the benchmark's details in sequence: when it was due (the date
-- opened plus its days), when it happened (the matter's first folio of that event), the days late, the work value and
-- disbursements it allows and what the matter had recorded by then; p_data 'C' completed events only, p_exception
-- 'Y' only events late by more than p_exception_pc percent of their days. The outputs give the benchmark (code,
-- description, measure group, days, size), the first event missed while a later one happened (w_missing_error), the
-- first event that happened before an earlier one (w_seq_error), 'Y' in w_bm_error when the benchmark has no details
-- and in w_finish_error when its last event has not happened. p_status, p_open and p_production_tolerance do not
-- narrow one matter.
-- @p_matter_no int
-- @p_status varchar
-- @p_open varchar
-- @p_exception varchar
-- @p_exception_pc decimal
-- @p_data varchar
-- @p_production_tolerance decimal
-- @w_missing_error varchar OUTPUT
-- @w_seq_error varchar OUTPUT
-- @w_bm_error varchar OUTPUT
-- @w_finish_error varchar OUTPUT
-- @bh_code varchar OUTPUT
-- @bh_description varchar OUTPUT
-- @bh_measure_group varchar OUTPUT
-- @bh_days int OUTPUT
-- @bh_size varchar OUTPUT
SELECT '' AS "@w_missing_error", '' AS "@w_seq_error", 'Y' AS "@w_bm_error", '' AS "@w_finish_error", '' AS "@bh_code", '' AS "@bh_description",
  '' AS "@bh_measure_group", 0 AS "@bh_days", '' AS "@bh_size", NULL AS "@opened";
SELECT 'Matter ' || @p_matter_no || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_matter_no);
SELECT h.bh_code AS "@bh_code", h.bh_description AS "@bh_description", h.bh_measure_group AS "@bh_measure_group", h.bh_days AS "@bh_days",
  h.bh_size AS "@bh_size", m.cma_date_op AS "@opened"
FROM Matter m JOIN Bench_Mark_Header h ON h.bh_work_type = m.cma_work_typ AND (ifnull(h.bh_size, '') = '' OR h.bh_size = m.cma_size)
WHERE m.cma_matter = @p_matter_no ORDER BY ifnull(h.bh_size, '') = '', h.bh_code LIMIT 1;
SELECT '' AS "@w_bm_error" WHERE EXISTS (SELECT 1 FROM Bench_Mark_Detail WHERE bd_code = @bh_code);
CREATE TEMP TABLE IF NOT EXISTS bm_progress (bd_event_seq int, bd_event varchar, bd_no_days int, bd_work_value decimal, bd_disbursement decimal,
  due_date datetime, actual_date datetime);
DELETE FROM temp.bm_progress;
INSERT INTO temp.bm_progress
SELECT d.bd_event_seq, d.bd_event, d.bd_no_days, d.bd_work_value, d.bd_disbursement, strftime('%Y-%m-%d %H:%M:%S.000', @opened, '+' || ifnull(d.bd_no_days, 0) || ' days'),
  (SELECT min(f.mfo_date_crt) FROM Matter_Folios f WHERE f.mfo_matter = @p_matter_no AND f.mfo_event = d.bd_event)
FROM Bench_Mark_Detail d WHERE d.bd_code = @bh_code;
SELECT p.bd_event AS "@w_missing_error" FROM temp.bm_progress p
WHERE p.actual_date IS NULL AND EXISTS (SELECT 1 FROM temp.bm_progress l WHERE l.bd_event_seq > p.bd_event_seq AND l.actual_date IS NOT NULL)
ORDER BY p.bd_event_seq LIMIT 1;
SELECT p.bd_event AS "@w_seq_error" FROM temp.bm_progress p
WHERE p.actual_date IS NOT NULL AND EXISTS (SELECT 1 FROM temp.bm_progress e WHERE e.bd_event_seq < p.bd_event_seq AND e.actual_date > p.actual_date)
ORDER BY p.bd_event_seq LIMIT 1;
SELECT 'Y' AS "@w_finish_error" FROM temp.bm_progress WHERE actual_date IS NULL
  AND bd_event_seq = (SELECT max(bd_event_seq) FROM temp.bm_progress);
SELECT @p_matter_no AS cma_matter, p.bd_event_seq, p.bd_event, p.bd_no_days, p.due_date, p.actual_date,
  CAST(julianday(ifnull(p.actual_date, datetime('now', 'localtime'))) - julianday(p.due_date) AS int) AS days_late,
  p.bd_work_value, p.bd_disbursement,
  (SELECT ifnull(sum(c.mc_amount), 0) FROM Cost_History c WHERE c.mc_matter = @p_matter_no AND c.mc_tr_type NOT IN ('D', 'AD')
     AND c.mc_date <= ifnull(p.actual_date, datetime('now', 'localtime'))) AS work_value,
  (SELECT ifnull(sum(c.mc_amount), 0) FROM Cost_History c WHERE c.mc_matter = @p_matter_no AND c.mc_tr_type = 'D'
     AND c.mc_date <= ifnull(p.actual_date, datetime('now', 'localtime'))) AS disbursements
FROM temp.bm_progress p
WHERE (@p_data <> 'C' OR p.actual_date IS NOT NULL)
  AND (@p_exception <> 'Y' OR julianday(ifnull(p.actual_date, datetime('now', 'localtime'))) - julianday(p.due_date) > ifnull(p.bd_no_days, 0) * ifnull(@p_exception_pc, 0) / 100.0)
ORDER BY p.bd_event_seq;

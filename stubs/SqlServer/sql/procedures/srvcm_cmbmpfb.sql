-- Stand-in for the database procedure: the benchmark performance of the matters of the work units p_work_unitf to
-- p_work_unitt, opened on or after p_date, of a status (p_status, empty: any), open, closed or all (p_open O, C, else
-- all): one row a matter that has a benchmark (of its work type, and size when the benchmark has one) - its days
-- against the benchmark's, its events done against the benchmark's, its recorded work value and disbursements
-- against what the benchmark allows, the variance of its days in percent, and 'Y' in exception when that is more than
-- p_exception_pc (p_exception 'Y': only those); work_on_target 'Y' when the work value is within
-- p_production_tolerance percent of what the benchmark allows.
-- @p_work_unitf varchar
-- @p_work_unitt varchar
-- @p_status varchar
-- @p_open varchar
-- @p_date datetime
-- @p_exception varchar
-- @p_exception_pc decimal
-- @p_production_tolerance decimal
SELECT cma_matter, cma_desc, cma_office, cma_work_typ, cma_status, cma_date_op, bh_code, bh_description, bh_days, days, events, events_done,
  bm_work_value, bm_disbursements, work_value, disbursements, variance_pc,
  CASE WHEN abs(work_value - bm_work_value) <= bm_work_value * ifnull(@p_production_tolerance, 0) / 100.0 THEN 'Y' ELSE 'N' END AS work_on_target,
  CASE WHEN variance_pc > ifnull(@p_exception_pc, 0) THEN 'Y' ELSE 'N' END AS exception
FROM (
  SELECT m.cma_matter, m.cma_desc, m.cma_office, m.cma_work_typ, m.cma_status, m.cma_date_op, h.bh_code, h.bh_description, h.bh_days,
    CAST(julianday(ifnull(m.cma_date_cl, datetime('now', 'localtime'))) - julianday(m.cma_date_op) AS int) AS days,
    (SELECT count(*) FROM Bench_Mark_Detail d WHERE d.bd_code = h.bh_code) AS events,
    (SELECT count(*) FROM Bench_Mark_Detail d WHERE d.bd_code = h.bh_code
       AND EXISTS (SELECT 1 FROM Matter_Folios f WHERE f.mfo_matter = m.cma_matter AND f.mfo_event = d.bd_event)) AS events_done,
    (SELECT ifnull(sum(d.bd_work_value), 0) FROM Bench_Mark_Detail d WHERE d.bd_code = h.bh_code) AS bm_work_value,
    (SELECT ifnull(sum(d.bd_disbursement), 0) FROM Bench_Mark_Detail d WHERE d.bd_code = h.bh_code) AS bm_disbursements,
    (SELECT ifnull(sum(c.mc_amount), 0) FROM Cost_History c WHERE c.mc_matter = m.cma_matter AND c.mc_tr_type NOT IN ('D', 'AD')) AS work_value,
    (SELECT ifnull(sum(c.mc_amount), 0) FROM Cost_History c WHERE c.mc_matter = m.cma_matter AND c.mc_tr_type = 'D') AS disbursements,
    CASE WHEN ifnull(h.bh_days, 0) = 0 THEN 0
      ELSE round((julianday(ifnull(m.cma_date_cl, datetime('now', 'localtime'))) - julianday(m.cma_date_op) - h.bh_days) * 100.0 / h.bh_days, 2) END AS variance_pc
  FROM Matter m JOIN Bench_Mark_Header h ON h.bh_code = (SELECT x.bh_code FROM Bench_Mark_Header x WHERE x.bh_work_type = m.cma_work_typ
    AND (ifnull(x.bh_size, '') = '' OR x.bh_size = m.cma_size) ORDER BY ifnull(x.bh_size, '') = '', x.bh_code LIMIT 1)
  WHERE m.cma_office BETWEEN @p_work_unitf AND @p_work_unitt AND m.cma_date_op >= @p_date AND (ifnull(@p_status, '') = '' OR m.cma_status = @p_status)
    AND (substr(@p_open, 1, 1) NOT IN ('O', 'C') OR (substr(@p_open, 1, 1) = 'C') = (m.cma_date_cl IS NOT NULL)))
WHERE @p_exception <> 'Y' OR variance_pc > ifnull(@p_exception_pc, 0)
ORDER BY cma_office, cma_matter;

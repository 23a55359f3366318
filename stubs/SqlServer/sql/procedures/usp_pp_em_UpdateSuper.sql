-- Stand-in for the database procedure: sets the employer superannuation percentage (em_er_sup) of several employees
-- at once, as p_em_act_usr: p_em_ids lists their ids and p_em_act_dates the action dates read with them, both
-- comma-separated in the same order. Fails (error 50000) and changes none if any of them was changed since.
-- @p_em_ids varchar
-- @p_em_act_dates varchar
-- @p_em_er_sup decimal
-- @p_em_act_usr varchar
CREATE TEMP TABLE IF NOT EXISTS super_updates (em_id int, em_act_date varchar);
DELETE FROM super_updates;
WITH RECURSIVE split(id, date, ids, dates) AS (
  SELECT NULL, NULL, ifnull(@p_em_ids, '') || ',', ifnull(@p_em_act_dates, '') || ','
  UNION ALL
  SELECT trim(substr(ids, 1, instr(ids, ',') - 1)), trim(substr(dates, 1, instr(dates, ',') - 1)),
    substr(ids, instr(ids, ',') + 1), substr(dates, instr(dates, ',') + 1)
  FROM split WHERE ids <> '')
INSERT INTO super_updates SELECT CAST(id AS int), date FROM split WHERE ifnull(id, '') <> '';
SELECT 'Employee ' || ifnull(e.em_emp_no, u.em_id) || ' was changed or deleted by another user.' AS "@error"
FROM super_updates u LEFT JOIN Employee e ON e.em_id = u.em_id
WHERE e.em_id IS NULL OR strftime('%Y-%m-%d %H:%M:%f', e.em_act_date) IS NOT strftime('%Y-%m-%d %H:%M:%f', u.em_act_date);
UPDATE Employee SET em_er_sup = @p_em_er_sup, em_act_usr = @p_em_act_usr,
  em_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), strftime('%Y-%m-%d %H:%M:%S.000', em_act_date, '+1 second'))
WHERE em_id IN (SELECT em_id FROM super_updates);

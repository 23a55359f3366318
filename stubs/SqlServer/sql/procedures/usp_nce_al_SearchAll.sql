-- Stand-in for the database procedure: the file alerts, newest first, at most p_max_records.
-- @p_max_records int
SELECT * FROM FileAlerts ORDER BY al_act_date DESC, al_id DESC LIMIT @p_max_records;

-- Stand-in for the database procedure: deletes one request if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_rf_act_date datetime
-- @p_rf_act_user varchar
-- @p_rf_request_no int
SELECT 'Request ' || @p_rf_request_no || ' was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Request_Fault WHERE rf_request_no = @p_rf_request_no AND rf_act_date = @p_rf_act_date);
DELETE FROM Request_Fault WHERE rf_request_no = @p_rf_request_no;

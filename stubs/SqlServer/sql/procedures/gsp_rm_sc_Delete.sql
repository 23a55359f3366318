-- Stand-in for the database procedure: deletes one scanned document if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_sc_act_date datetime
-- @p_sc_act_user varchar
-- @p_sc_id int
SELECT 'The scanned document was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ScanDocs WHERE sc_id = @p_sc_id AND sc_act_date = @p_sc_act_date);
DELETE FROM ScanDocs WHERE sc_id = @p_sc_id;

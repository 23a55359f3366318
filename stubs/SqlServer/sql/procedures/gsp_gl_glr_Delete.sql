-- Stand-in for the database procedure: deletes one GL report code if its action date is still the one read.
-- @p_action varchar
-- @p_glr_act_date datetime
-- @p_glr_act_user varchar
-- @p_glr_id int
SELECT 'The report code was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ReportCodes WHERE glr_id = @p_glr_id AND glr_act_date = @p_glr_act_date);
DELETE FROM ReportCodes WHERE glr_id = @p_glr_id;

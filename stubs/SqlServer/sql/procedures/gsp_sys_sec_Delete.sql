-- Stand-in for the database procedure: deletes one security record (Security), row p_sec_id, if its action date is
-- still p_sec_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_sec_act_date datetime
-- @p_sec_act_user varchar
-- @p_sec_id int
SELECT 'The security record was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Security WHERE sec_ID = @p_sec_id AND sec_act_date IS @p_sec_act_date);
DELETE FROM Security WHERE sec_ID = @p_sec_id;

-- Stand-in for the database procedure: deletes one missing file record if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_mf_act_date datetime
-- @p_mf_act_user varchar
-- @p_mf_id int
SELECT 'The missing file record was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Missing_Files WHERE mf_id = @p_mf_id AND mf_act_date = @p_mf_act_date);
DELETE FROM Missing_Files WHERE mf_id = @p_mf_id;

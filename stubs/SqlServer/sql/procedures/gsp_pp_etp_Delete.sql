-- Stand-in for the database procedure: deletes the termination payment details p_etp_id of a pay if their action date
-- is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_etp_act_date datetime
-- @p_etp_act_user varchar
-- @p_etp_id int
SELECT 'The termination payment was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Termination WHERE etp_id = @p_etp_id AND etp_act_date = @p_etp_act_date);
DELETE FROM Earn_Termination WHERE etp_id = @p_etp_id;

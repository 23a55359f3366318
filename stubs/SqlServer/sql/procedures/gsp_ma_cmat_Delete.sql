-- Stand-in for the database procedure: deletes one matter attendance if its action date is still the one read
-- (no date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_cmat_act_date datetime
-- @p_cmat_act_user varchar
-- @p_cmat_id int
SELECT 'The matter attendance was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Attendances WHERE cmat_id = @p_cmat_id AND (@p_cmat_act_date IS NULL OR cmat_act_date = @p_cmat_act_date));
DELETE FROM Matter_Attendances WHERE cmat_id = @p_cmat_id;

-- Stand-in for the database procedure: deletes one standing journal line if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_glsjt_act_date datetime
-- @p_glsjt_act_user varchar
-- @p_glsjt_id int
SELECT 'The standing journal line was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Standing_Journal_Trans WHERE glsjt_ID = @p_glsjt_id AND glsjt_act_date = @p_glsjt_act_date);
DELETE FROM Standing_Journal_Trans WHERE glsjt_ID = @p_glsjt_id;

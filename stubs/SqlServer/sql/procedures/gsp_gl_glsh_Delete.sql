-- Stand-in for the database procedure: deletes one standing journal with its lines if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_glsh_act_date datetime
-- @p_glsh_act_user varchar
-- @p_glsh_id int
SELECT 'The standing journal was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Standing_Journal WHERE glsh_ID = @p_glsh_id AND glsh_act_date = @p_glsh_act_date);
DELETE FROM Standing_Journal_Trans WHERE glsjt_jrnl_no = (SELECT glsh_jrnl_no FROM Standing_Journal WHERE glsh_ID = @p_glsh_id);
DELETE FROM Standing_Journal WHERE glsh_ID = @p_glsh_id;

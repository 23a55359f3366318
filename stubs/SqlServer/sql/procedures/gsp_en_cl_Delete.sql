-- Stand-in for the database procedure: deletes one entity attribute if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_cl_act_date datetime
-- @p_cl_act_usr varchar
-- @p_cl_id int
SELECT 'The attribute was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_id = @p_cl_id AND cl_act_date = @p_cl_act_date);
DELETE FROM EntityAttributes WHERE cl_id = @p_cl_id;

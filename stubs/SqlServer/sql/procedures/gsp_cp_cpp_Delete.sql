-- Stand-in for the database procedure: deletes periodic payment p_cpp_id (Per_Pay) if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_cpp_act_date datetime
-- @p_cpp_act_user varchar
-- @p_cpp_id int
SELECT 'The periodic payment was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Per_Pay WHERE cpp_ID = @p_cpp_id AND cpp_act_date = @p_cpp_act_date);
DELETE FROM Per_Pay WHERE cpp_ID = @p_cpp_id;

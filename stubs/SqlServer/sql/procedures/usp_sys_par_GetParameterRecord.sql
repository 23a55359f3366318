-- Stand-in for the database procedure: the Parameters row of id p_par_id.
-- @p_par_id int
SELECT * FROM Parameters WHERE Par_ID = @p_par_id;

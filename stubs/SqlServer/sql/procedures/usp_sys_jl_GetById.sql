-- Stand-in for the database procedure: the run log with id p_jl_id.
-- @p_jl_id int
SELECT * FROM Job_Logs WHERE jl_id = @p_jl_id;

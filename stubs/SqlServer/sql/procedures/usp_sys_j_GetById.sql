-- Stand-in for the database procedure: the job with id p_j_id.
-- @p_j_id int
SELECT * FROM Jobs WHERE j_id = @p_j_id;

-- Stand-in for the database procedure: one status history entry by its id.
-- @p_msh_id int
SELECT * FROM Matter_Status_History WHERE msh_id = @p_msh_id;

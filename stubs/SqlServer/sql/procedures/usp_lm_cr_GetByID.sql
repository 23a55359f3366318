-- Stand-in for the database procedure: one revenue record by its id.
-- @p_cr_id int
SELECT * FROM Client_Revenue WHERE cr_id = @p_cr_id;

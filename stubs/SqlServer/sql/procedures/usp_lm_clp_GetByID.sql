-- Stand-in for the database procedure: one percentage matter by its id.
-- @p_id int
SELECT * FROM Client_Matters_PC WHERE clp_id = @p_id;

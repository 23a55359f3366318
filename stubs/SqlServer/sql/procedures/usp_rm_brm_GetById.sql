-- Stand-in for the database procedure: the brand mapping with id p_brm_id.
-- @p_brm_id int
SELECT * FROM Brands_Mapping WHERE brm_id = @p_brm_id;

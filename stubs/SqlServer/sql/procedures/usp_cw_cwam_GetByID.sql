-- Stand-in for the database procedure: the mapping of a matter to a client web resource with id p_cwam_id.
-- @p_cwam_id int
SELECT * FROM Resource_CWA_Matters WHERE cwam_id = @p_cwam_id;

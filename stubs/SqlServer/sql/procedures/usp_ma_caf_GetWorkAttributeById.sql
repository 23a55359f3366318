-- Stand-in for the database procedure: one work attribute by its id.
-- @p_caf_id int
SELECT * FROM Work_Attribute WHERE caf_ID = @p_caf_id;

-- Stand-in for the database procedure: one notation (NotationDataSet.Notations).
-- @p_no_id int
SELECT * FROM ls_Notations WHERE no_id = @p_no_id;

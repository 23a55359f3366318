-- Stand-in for the database procedure: one matter cost.
-- @p_mc_id int
SELECT * FROM Cost_History WHERE mc_ID = @p_mc_id;

-- Stand-in for the database procedure: one service component by its id.
-- @p_mcc_id int
SELECT * FROM MatterComponents WHERE mcc_id = @p_mcc_id;

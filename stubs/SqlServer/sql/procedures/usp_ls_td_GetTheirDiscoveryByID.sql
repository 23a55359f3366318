-- Stand-in for the database procedure: one of the other side's discovery numbers (TheirDiscoveryDataSet.TheirDiscovery).
-- @p_td_id int
SELECT * FROM ls_TheirDiscovery WHERE td_id = @p_td_id;

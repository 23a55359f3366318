-- Stand-in for the database procedure: the costs of a matter billed on one bill (MatterCostsDataSet.MatterCosts), in
-- date order (at most p_max_records; 0 no limit).
-- @p_mc_matter int
-- @p_mc_ref_no varchar
-- @p_max_records int = 0
SELECT * FROM Cost_History WHERE mc_matter = @p_mc_matter AND mc_binv = @p_mc_ref_no ORDER BY mc_date, mc_ID
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: the brand mapping of work unit p_work_unit (none if it has no brand).
-- @p_work_unit varchar
SELECT * FROM Brands_Mapping WHERE brm_work_unit = @p_work_unit;

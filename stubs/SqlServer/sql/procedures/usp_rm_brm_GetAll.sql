-- Stand-in for the database procedure: every brand mapping (work unit to brand code), by work unit.
SELECT * FROM Brands_Mapping ORDER BY brm_work_unit;

-- Stand-in for the database procedure: the deduction codes (Parameters type 'PD') for the single touch payroll phase 2
-- health check, by code, each with stp2_reviewed 'Y' and who reviewed it and when once it is marked reviewed
-- (STPPhase2ReviewedParams), else 'N'.
SELECT p.*, CASE WHEN r.par_code IS NULL THEN 'N' ELSE 'Y' END AS stp2_reviewed, r.reviewed_by, r.reviewed_date
FROM Parameters p LEFT JOIN STPPhase2ReviewedParams r ON r.par_type = p.Par_Type AND r.par_code = p.Par_Code
WHERE p.Par_Type = 'PD' ORDER BY p.Par_Code;

-- Stand-in for the database procedure: marks payment or deduction code p_par_code of type p_par_type as reviewed for
-- single touch payroll phase 2 by p_userid (p_action 'Add') or no longer reviewed ('Delete'). An unknown code or
-- action fails (error 50000).
-- @p_par_type varchar
-- @p_par_code varchar
-- @p_action varchar
-- @p_userid varchar
SELECT 'Parameter ' || @p_par_type || '/' || @p_par_code || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = @p_par_type AND Par_Code = @p_par_code);
SELECT 'Unknown action ' || @p_action || '.' AS "@error" WHERE @p_action NOT IN ('Add', 'Delete');
INSERT OR REPLACE INTO STPPhase2ReviewedParams (par_type, par_code, reviewed_by, reviewed_date)
SELECT @p_par_type, @p_par_code, @p_userid, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') WHERE @p_action = 'Add';
DELETE FROM STPPhase2ReviewedParams WHERE @p_action = 'Delete' AND par_type = @p_par_type AND par_code = @p_par_code;

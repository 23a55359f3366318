-- Stand-in for the database procedure: one GL report code by its code.
-- @p_glr_code varchar
SELECT * FROM ReportCodes WHERE glr_code = @p_glr_code;

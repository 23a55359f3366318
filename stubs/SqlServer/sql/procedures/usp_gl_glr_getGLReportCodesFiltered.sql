-- Stand-in for the database procedure: the GL report codes from p_glr_code on, in code order, at most p_max_records.
-- @p_glr_code varchar
-- @p_max_records int
SELECT * FROM ReportCodes WHERE glr_code >= ifnull(@p_glr_code, '') ORDER BY glr_code
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

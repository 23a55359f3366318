-- Stand-in for the database procedure: the GL report codes in code order, at most p_max_records (0: all).
-- @p_max_records int
SELECT * FROM ReportCodes ORDER BY glr_code
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

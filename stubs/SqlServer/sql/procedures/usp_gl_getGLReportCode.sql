-- Stand-in for the database procedure: one GL report code by its id (GLManager.GetGLReportCode).
-- @p_glr_id int
SELECT * FROM ReportCodes WHERE glr_id = @p_glr_id;

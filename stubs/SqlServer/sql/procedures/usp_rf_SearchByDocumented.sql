-- Stand-in for the database procedure: the requests whose documentation flag is p_documented, with their
-- lookups, newest first.
-- @p_documented varchar
SELECT * FROM Request_Fault_Search WHERE COALESCE(rf_documented, '') = @p_documented ORDER BY rf_request_no DESC;

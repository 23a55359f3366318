-- Stand-in for the database procedure: the requests released in the release whose code name is p_codename (a
-- release is a parameter of type RF, its code name Par_Descript), with their lookups, newest first.
-- @p_codename varchar
SELECT * FROM Request_Fault_Search
WHERE rf_release_as IN (SELECT Par_Code FROM Parameters WHERE Par_Type = 'RF' AND Par_Descript = @p_codename)
ORDER BY rf_request_no DESC;

-- Stand-in for the database procedure: the requests of the comma-separated list w_list, with their lookups, in
-- request order, for printing (FormsDataSet.FormData).
-- @w_list varchar
SELECT * FROM Request_Fault_Search
WHERE instr(',' || replace(@w_list, ' ', '') || ',', ',' || rf_request_no || ',') > 0 ORDER BY rf_request_no;

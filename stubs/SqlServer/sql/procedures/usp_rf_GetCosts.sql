-- Stand-in for the database procedure: the costs posted against request w_request_no (Cost_History rows whose
-- reference is the request's number; srvrf_rfwbu and srvrf_rfbill post them) on matter w_matter (0 for any), by
-- date.
-- @w_matter int
-- @w_request_no int
SELECT * FROM Cost_History WHERE mc_ref_no = CAST(@w_request_no AS varchar) AND mc_sys = 'RF' AND (@w_matter = 0 OR mc_matter = @w_matter)
ORDER BY mc_date, mc_ID;

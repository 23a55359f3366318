-- Stand-in for the database procedure: a client web user's requests for the request workbench, newest first,
-- one row each with "Req No" (the grid's key) and what the grid shows: those of user p_client, or with
-- p_own_requests_only 0 also those of the other users of its entity (Resources.re_client_no) that are not private.
-- p_action the kind of search: OUTSTANDING REQUESTS (status under 80), REQUESTNO (p_request_no), VERSION
-- (p_version, the version reported in), RELEASE (p_version, the release it is in), WORDS (p_search in the details,
-- action or remarks), STATUSANDDATE (status p_status since p_date), MODULEANDSTATUS (module p_system, status
-- p_status), UNREAD (changed since the client read it), anything else all.
-- @p_action varchar
-- @p_client varchar
-- @p_search varchar
-- @p_request_no int
-- @p_version varchar
-- @p_status int
-- @p_date datetime
-- @p_system varchar
-- @p_own_requests_only bit
SELECT rf_request_no AS "Req No", rf_date AS "Date", wt_reqtype AS "Type", wt_system AS "Module", wt_status AS "Status",
  rf_status_date AS "Status Date", wt_version AS "Version", rf_contact AS "Contact", rf_details AS "Details", rf_client_read_flag AS "Unread"
FROM Request_Fault_Search
WHERE (upper(rf_client) = upper(@p_client) OR (@p_own_requests_only = 0 AND COALESCE(rf_private, '') <> 'Y' AND upper(rf_client) IN (
        SELECT upper(o.re_res_no) FROM Resources o JOIN Resources u ON o.re_client_no = u.re_client_no WHERE upper(u.re_res_no) = upper(@p_client))))
  AND CASE upper(@p_action)
    WHEN 'OUTSTANDING REQUESTS' THEN rf_status < 80
    WHEN 'REQUESTNO' THEN rf_request_no = @p_request_no
    WHEN 'VERSION' THEN rf_version = @p_version
    WHEN 'RELEASE' THEN rf_release_as = @p_version
    WHEN 'WORDS' THEN (rf_details LIKE '%' || @p_search || '%' OR rf_action LIKE '%' || @p_search || '%' OR rf_remarks LIKE '%' || @p_search || '%')
    WHEN 'STATUSANDDATE' THEN rf_status = @p_status AND rf_status_date >= date(@p_date)
    WHEN 'MODULEANDSTATUS' THEN rf_system = @p_system AND rf_status = @p_status
    WHEN 'UNREAD' THEN rf_client_read_flag = 'U'
    ELSE 1 END
ORDER BY rf_request_no DESC;

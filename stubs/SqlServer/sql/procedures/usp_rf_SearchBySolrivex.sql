-- Stand-in for the database procedure: the requests the firm searches, with their lookups, newest first, at most
-- p_max_records (0 for all), narrowed by p_client (the client; '' for any), p_user (assigned to; '' for any),
-- p_product (the module's product, R3's Par_parent; '' for any), p_client_manager (the client entity's manager;
-- '' for any) and p_matter (0 for any).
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
-- @p_user varchar
-- @p_product varchar
-- @p_client_manager varchar
-- @p_matter int
-- @p_max_records int = 0
SELECT * FROM Request_Fault_Search
WHERE (COALESCE(@p_client, '') = '' OR upper(rf_client) = upper(@p_client)) AND (COALESCE(@p_user, '') = '' OR rf_assigned_to = @p_user)
  AND (COALESCE(@p_product, '') = '' OR w_product = @p_product) AND (COALESCE(@p_client_manager, '') = '' OR w_client_manager = @p_client_manager)
  AND (COALESCE(@p_matter, 0) = 0 OR rf_matter = @p_matter)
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
ORDER BY rf_request_no DESC LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

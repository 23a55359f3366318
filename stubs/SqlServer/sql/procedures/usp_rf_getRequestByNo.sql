-- Stand-in for the database procedure: request p_request_no with its lookups; with p_error_if_absent 'Y' an
-- unknown number is error 50000. With p_clear_client_read_flag 'Y' and the request being user p_user_id's own,
-- its client read flag is cleared (the client has read it; the action date stays).
-- @p_request_no int
-- @p_user_id varchar
-- @p_clear_client_read_flag varchar
-- @p_error_if_absent varchar
SELECT 'Request ' || @p_request_no || ' does not exist.' AS "@error"
WHERE @p_error_if_absent = 'Y' AND NOT EXISTS (SELECT 1 FROM Request_Fault WHERE rf_request_no = @p_request_no);
UPDATE Request_Fault SET rf_client_read_flag = ''
WHERE @p_clear_client_read_flag = 'Y' AND rf_request_no = @p_request_no AND upper(rf_client) = upper(@p_user_id);
SELECT * FROM Request_Fault_Search WHERE rf_request_no = @p_request_no;

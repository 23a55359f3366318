-- Stand-in for the database procedure: sets an STP report's status (dated now), its conversation id and the gateway's response.
-- @p_stp_id int
-- @p_stp_status varchar
-- @p_stp_conversation_id varchar
-- @p_stp_response varchar
UPDATE pp_stp_reports SET stp_status = @p_stp_status, stp_status_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  stp_conversation_id = @p_stp_conversation_id, stp_response = @p_stp_response
WHERE stp_id = @p_stp_id;
